/*
 * Row class for table Vlogs: an ID, LogTime kept as text, and Content.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Vlogs")]
    public class VlogsModel
    {
        public int ID { get; set; }
        public string LogTime { get; set; }
        public string Content { get; set; }
    }
}
