using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("DBrushRecordX")]
    public class DBrushRecordXModel
    {
        public int ID { get; set; }
    }
}
