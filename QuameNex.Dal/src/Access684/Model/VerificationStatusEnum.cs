/*
 * Device task status codes; 0 is both waiting-to-send and the enum's default.
 */
namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 任务状态（DeviceTask.TaskStatus）
    /// </summary>
    public enum VerificationStatusEnum
    {
        等待下发 = 0
    }
}
