/*
 * Row class for table XsearchPoint: a point name, the integers ContrlID and ReaderID, and Adr as
 * text.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("XsearchPoint")]
    public class XsearchPointModel
    {
        public int ID { get; set; }
        public string PointName { get; set; }
        public int ContrlID { get; set; }
        public int ReaderID { get; set; }
        public string Adr { get; set; }
    }
}
