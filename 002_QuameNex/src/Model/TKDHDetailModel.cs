using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKDHDetail")]
    public class TKDHDetailModel
    {
        public int ID { get; set; }
    }
}
