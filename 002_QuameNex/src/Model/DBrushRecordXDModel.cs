using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("DBrushRecordXD")]
    public class DBrushRecordXDModel
    {
        public int ID { get; set; }
    }
}
