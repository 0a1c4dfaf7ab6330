/*
 * Queues tasks that send arming time tables to one device. SetAutoArming and SetArmingHint follow
 * the same steps with interval type 0 and 1. Each looks up the device serial and, when
 * isDownloadNull is true, first inserts a logged task with an empty table. It then inserts a
 * second task whose table holds the device's door time rows ordered by door number, or an empty
 * table when there are none. The return value is the last task id, or 0 if any step throws.
 */
using System.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Dal;

namespace QuameNex.Bll.Access684
{
    public class DeviceTaskDoorListBll
    {

        public static DeviceTaskDoorListBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<DeviceTaskDoorListBll>.Instance; }
        }

        /// <summary>
        /// 设置布撤防功能-自动布防时段表
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="isDownloadNull">若没有数据也下载么？对某些重传多次执行SetAutoArming会导致重复下载数据.</param>
        public int SetAutoArming(int deviceId, bool isDownloadNull=true)
        {  
            // A fresh log helper is created on each call; it is only used for the empty-table
            // task.
            var logBll = new LogBll<DeviceTaskModel>();
            try
            {
                var devsn = DeviceListDal.Instance.GetDeviceSerialNumberBy(deviceId);
                // Rows[0] throws when the device id has no serial row, which the catch turns into
                // a return of 0.
                var task = new DeviceTaskModel
                {
                    TaskCommand = "SetAutoArming",
                    TaskName = "设置自动布防时段",
                    ActionType = true,
                    TaskStatus = 0,
                    DeviceID = deviceId,
                    DeviceSerialNumber = devsn.Rows[0]["DeviceSerialNumber"].ToString(),
                    TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };


                //获取数据
                var doors = TimeIntervalBll.Instance.GetListByDeviceId(deviceId, 0);

                // With the default true, two tasks are queued per call, an empty TabAutoArming and
                // then the filled one. With false, only the second is queued.
                if (isDownloadNull)
                {
                    task.TaskContents = "{\"TabAutoArming\":[]}";
                    // This id is overwritten by the second insert, which reuses the same task
                    // object with new contents.
                    task.TaskID = DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                    logBll.AddLog(task, task.TaskName);
                }

                if (doors != null && doors.Count() > 0)
                {
                    // Rows are sorted by DoorNo and renamed to DoorID, giving
                    // {"TabAutoArming":[{"DoorID":1,"TimeStart":...,"TimeEnd":...}]}.
                    var querys = from t in doors.AsQueryable().OrderBy(t => t.DoorNo)
                        select new {DoorID = t.DoorNo, TimeStart = t.TimeStart, TimeEnd = t.TimeEnd};
                    task.TaskContents = JSONhelper.ToJson(new {TabAutoArming = querys});
                }
                else
                {
                    task.TaskContents = "{\"TabAutoArming\":[]}";
                }
                task.TaskID = DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                return task.TaskID;
            }
            catch (System.Exception ex)
            {
                LogHelper.logger.Error(LogHelper.FormatMsgWithTitle("设置布撤防功能-自动布防时段表", string.Format("方法异常,SetAutoArming,deviceId={0},isDownloadNull={1}",deviceId,isDownloadNull),"SetAutoArming()"),ex);
                return 0;
            }
        }

        /// <summary>
        /// 布防提醒设置
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="isDownloadNull">若没有数据也下载么？对某些重传多次执行SetArmingHint会导致重复下载数据.</param>
        public int SetArmingHint(int deviceId, bool isDownloadNull = true)
        {
            var logBll = new LogBll<DeviceTaskModel>();
            try
            {
                var devsn = DeviceListDal.Instance.GetDeviceSerialNumberBy(deviceId);
                var task = new DeviceTaskModel
                {
                    TaskCommand = "SetArmingHint",
                    TaskName = "设置布防提醒时段",
                    ActionType = true,
                    TaskStatus = 0,
                    DeviceID = deviceId,
                    DeviceSerialNumber = devsn.Rows[0]["DeviceSerialNumber"].ToString(),
                    TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };

                // Interval type 1 selects the hint periods, where SetAutoArming uses 0.
                var doors = TimeIntervalBll.Instance.GetListByDeviceId(deviceId,1);

                // As in SetAutoArming, true queues an empty TabArmingHint task first and logs it.
                // False queues only the task below.
                if (isDownloadNull)
                {
                    task.TaskContents = "{\"TabArmingHint\":[]}"; 
                    task.TaskID = DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                    logBll.AddLog(task, task.TaskName);
                }

                if (doors != null && doors.Count() > 0)
                {
                    var querys = from t in doors.AsQueryable().OrderBy(t => t.DoorNo)
                        select new {DoorID = t.DoorNo, TimeStart = t.TimeStart, TimeEnd = t.TimeEnd};
                    task.TaskContents = JSONhelper.ToJson(new {TabArmingHint = querys});
                }
                else
                {
                    task.TaskContents = "{\"TabArmingHint\":[]}";
                }
                // The returned id is that of this final task.
                task.TaskID = DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                return task.TaskID;

            }
            catch (System.Exception ex)
            {
                LogHelper.logger.Error(LogHelper.FormatMsgWithTitle("设置布撤防功能-布防提醒时段", string.Format("方法异常,SetArmingHint,deviceId={0},isDownloadNull={1}", deviceId, isDownloadNull), "SetArmingHint()"), ex);
                return 0;
            }
        }
    }
}
