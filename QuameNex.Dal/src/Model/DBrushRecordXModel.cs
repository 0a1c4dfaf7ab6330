/*
 * Same columns as DBrushRecordXDModel, but mapped to the DBrushRecordX table.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("DBrushRecordX")]
    public class DBrushRecordXModel
    {
        public int ID { get; set; }
        public string CardID { get; set; }
        public int ContrlID { get; set; }
        public int ReaderID { get; set; }
        public string BrushTime { get; set; }
    }
}
