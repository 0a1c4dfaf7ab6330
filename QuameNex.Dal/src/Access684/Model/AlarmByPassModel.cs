/*
 * Maps one AlarmByPass row per device, door and event type; ByPass is stored as an int, not a
 * bool.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 报警旁路
    /// </summary>
    [TableName("AlarmByPass")]
    public class AlarmByPassModel
    {
        public int DeviceID { get; set; }
        public int DoorID { get; set; }
        public string EventType { get; set; }
        public int ByPass { get; set; }
    }
}
