/*
 * Row of DeviceEventLinkage pairing an input event and address on a device door with an output
 * event and address. ExportTime and ClosingState are ints, and GenRecord is a bool.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 事件联动
    /// </summary>
    [TableName("DeviceEventLinkage")]
    public class DeviceEventLinkageModel
    {
        public int EventLinkageID { get; set; }
        public int DeviceID { get; set; }
        public int DoorNo { get; set; }
        public int InputEvent { get; set; }
        public int InputAddr { get; set; }
        public int OutputEvent { get; set; }
        public int OutputAddr { get; set; }
        public int ExportTime { get; set; }
        public bool GenRecord { get; set; }
        public int ClosingState { get; set; }
    }
}
