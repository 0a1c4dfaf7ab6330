/*
 * Row of DeviceTask. A task names its device by both DeviceID and DeviceSerialNumber; its command,
 * contents and set time are strings, while ActionType is a bool.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 设备任务
    /// </summary>
    [TableName("DeviceTask")]
    public class DeviceTaskModel
    {
        public int TaskID { get; set; }
        public int DeviceID { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string TaskCommand { get; set; }
        public string TaskName { get; set; }
        public bool ActionType { get; set; }
        public int TaskStatus { get; set; }
        public string TaskSetTime { get; set; }
        public string TaskContents { get; set; }
    }
}
