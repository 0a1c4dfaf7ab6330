/*
 * Records an int OperateType, a reason, the operator and the time against a ChannelId in
 * Park_ChannelOperateRecord.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_ChannelOperateRecord")]
    public class OperateRecord
    {
        public int ID { get; set; }
        public string ChannelId { get; set; }
        public int OperateType { get; set; }
        public string Reason { get; set; }
        public string Operator { get; set; }
        public string OperateTime { get; set; }
    }
}
