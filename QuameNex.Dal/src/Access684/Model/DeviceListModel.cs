/*
 * Row of DeviceList. Other models point to a device either by DeviceID (doors, permissions, tasks)
 * or by DeviceSerialNumber (ports, event records), so joins may need either key.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 设备列表
    /// </summary>
    [TableName("DeviceList")]
    public class DeviceListModel
    {
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string DeviceIP { get; set; }
        public string DeviceMac { get; set; }
        public string DeviceVersion { get; set; }
        public int AreaID { get; set; }
        public int DoorType { get; set; }
        public int LockCount { get; set; }
        public int UserInCount { get; set; }
        public int PermServiceCtrlFuncEnable { get; set; }
    }
}
