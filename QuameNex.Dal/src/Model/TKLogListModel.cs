/*
 * TKLogList entries: an ID, a LogTime kept as a string, and free Content text.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKLogList")]
    public class TKLogListModel
    {
        public int ID { get; set; }
        public string LogTime { get; set; }
        public string Content { get; set; }
    }
}
