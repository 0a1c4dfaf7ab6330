/*
 * Row class for table Visitor_IDCardSign; all three columns, SignTime included, are held as
 * strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Visitor
{
    [TableName("Visitor_IDCardSign")]
    public class IDCardSignModel
    {
        public string IDCard { get; set; }
        public string Name { get; set; }
        public string SignTime { get; set; }
    }
}
