/*
 * Row of DevicePortList. A port is tied to its device by DeviceSerialNumber rather than DeviceID,
 * and holds one input setting and one output setting.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 设备端口
    /// </summary>
    [TableName("DevicePortList")]
    public class DevicePortListModel
    {
        public int DevicePortID { get; set; }
        public string DeviceSerialNumber { get; set; }
        public int PortNo { get; set; }
        public bool InEnable { get; set; }
        public int InFunctionID { get; set; }
        public int InValidState { get; set; }
        public bool OutEnable { get; set; }
        public int OutFunctionID { get; set; }
    }
}
