/*
 * Maps OpenDoorReason rows: a reason text linked to a system user ID.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 开门原因
    /// </summary>
    [TableName("OpenDoorReason")]
    public class OpenDoorReason
    {
        public int ID { get; set; }
        public int SysUserId { get; set; }
        public string Reason { get; set; }
    }
}
