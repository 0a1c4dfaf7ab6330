/*
 * Row class for table XCheckTime: an ID and CheckTime kept as text.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("XCheckTime")]
    public class XCheckTimeModel
    {
        public int ID { get; set; }
        public string CheckTime { get; set; }
    }
}
