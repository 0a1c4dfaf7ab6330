/*
 * Row class for table XLineName: LineID, LineName, FirstName and the integers PointTeen and
 * AllTime.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("XLineName")]
    public class XLineNameModel
    {
        public int LineID { get; set; }
        public string LineName { get; set; }
        public string FirstName { get; set; }
        public int PointTeen { get; set; }
        public int AllTime { get; set; }
    }
}
