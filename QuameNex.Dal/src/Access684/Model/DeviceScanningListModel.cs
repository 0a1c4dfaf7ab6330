/*
 * Row of DeviceScanningList holding only a DeviceID.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 扫描到的设备
    /// </summary>
    [TableName("DeviceScanningList")]
    public class DeviceScanningListModel
    {
        public int DeviceID { get; set; }
    }
}
