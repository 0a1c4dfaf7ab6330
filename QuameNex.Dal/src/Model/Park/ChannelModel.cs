/*
 * One Park_Channel row with channelid, parkId, name, number, lcd and iosign values, plus Operator
 * and OperateTime; every field is a string.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_Channel")]
    public class ChannelModel
    {
        public string channelid { get; set; }
        public string parkId { get; set; }
        public string channelname { get; set; }
        public string channelno { get; set; }
        public string lcd { get; set; }
        public string iosign { get; set; }
        public string Operator { get; set; }
        public string OperateTime { get; set; }
    }
}
