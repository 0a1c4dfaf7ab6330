/*
 * A WarnInfo row with an ID, Content, and a WarnTime kept as text rather than DateTime.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Map
{
    [TableName("WarnInfo")]
    public class WarnInfoModel
    {
        public int ID { get; set; }
        public string WarnTime { get; set; }
        public string Content { get; set; }
    }
}
