using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKFFloor")]
    public class TKFFloorModel
    {
        public int ID { get; set; }
    }
}
