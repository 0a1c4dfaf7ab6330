/*
 * Row class for table VisitorTypes: an ID, a name and an IsDefault flag.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Visitor
{
    [TableName("VisitorTypes")]
    public class VisitorType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }
}
