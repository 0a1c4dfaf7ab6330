/*
 * Row class for table XClassSet: a ClassID, class and line names, three times kept as strings, and
 * the integer LineAllTime.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("XClassSet")]
    public class XClassSetModel
    {
        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public string LineName { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int LineAllTime { get; set; }
        public string ReturnTime { get; set; }
    }
}
