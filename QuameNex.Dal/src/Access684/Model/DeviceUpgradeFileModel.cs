/*
 * Row of DeviceUpgradeFile pairing a numeric FileID with a file name.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 设备升级文件
    /// </summary>
    [TableName("DeviceUpgradeFile")]
    public class DeviceUpgradeFileModel
    {
        public int FileID { get; set; }
        public string FileName { get; set; }
    }
}
