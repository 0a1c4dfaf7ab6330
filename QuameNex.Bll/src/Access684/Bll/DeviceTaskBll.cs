/*
 * Builds device tasks for access controllers and queues each one through
 * DeviceTaskDal.InsertIdentityBy. Most public methods follow the same path. They fill a
 * DeviceTaskModel with a TaskCommand, a TaskName, an ActionType and TaskStatus 0, and turn DAL
 * tables into a JSON TaskContents string. Then, for each device, they look up the serial number
 * and insert the task. Batch methods such as SetAllParameter, SetEmpCompetence and
 * SetEmpCompetenceAll call the single-device builders in a fixed order and fold the results into a
 * JsonMessage string. Apart from three lookup arrays read by SetDoorListBy, the class keeps no
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Model;
using System.Data;
using QuameNex.Common;
using System.Threading;
using System.Transactions;
using QuameNex.Common.Data;
using QuameNex.Bll.Access684;
using QuameNex.Bll;
using QuameNex.Dal;
using QuameNex.Dal.Access684;
using QuameNex.Model.Access684;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 描述：  任务管理
    /// </summary>

    public class DeviceTaskBll
    {
        #region 单例
        /// <summary>
        /// Returns the one shared instance held by SingletonProvider. Each method creates its own
        /// DeviceTaskModel per call, so calls on this shared object do not leave model data behind
        /// for the next call.
        /// </summary>
        public static DeviceTaskBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<DeviceTaskBll>.Instance; }
        }
        #endregion
        #region 添加
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Add(DeviceTaskModel model)
        {
            // InsertIdentityBy with the key name taskid returns the identity of the new task row.
            // Throughout this class a value above 0 counts as a successful insert, and several
            // methods copy it into TaskID before writing the operation log.
            int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            return result;
        }
        #endregion
        #region 更新
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Update(DeviceTaskModel model)
        {
            // Passes the model straight to the DAL and returns whatever DeviceTaskDal.Update
            // reports, with no checks or defaults applied here.
            return DeviceTaskDal.Instance.Update(model);
        }
        #endregion
        #region 删除
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="keyid">TaskID</param>
        /// <returns></returns>
        public int Delete(int keyid)
        {
            // Deletes by key through the DAL. DeleteTask, by contrast, does not remove rows and
            // only passes each task to UpdateTaskBy.
            return DeviceTaskDal.Instance.Delete(keyid);
        }
        #endregion
        #region 删除任务
        /// <summary>
        /// 删除任务
        /// </summary>
        /// <param name="TaskIDS"></param>
        /// <returns></returns>
        public string DeleteTask(string TaskIDS)
        {

            // result holds only the value of the most recent UpdateTaskBy call. The Data and
            // Success fields of the returned message therefore describe the last id in the list.
            var result = 0;
            // Message changes to DeleteSuccess as soon as any id updates, and later ids that
            // return 0 do not reset it.
            string Message = "DeleteFailed";

            // A list such as "5,9" yields two ids. Each piece goes through Convert.ToInt32, which
            // throws on an empty or non-numeric piece and ends the method with that exception
            // instead of a JSON message.
            string[] TaskIDList = TaskIDS.Split(',');
            for (int i = 0; i < TaskIDList.Length; i++)
            {
                // The task is not removed here. Each id is handed to UpdateTaskBy together with
                // the current time, formatted as yyyy-MM-dd HH:mm:ss.
                result = DeviceTaskDal.Instance.UpdateTaskBy(Convert.ToInt32(TaskIDList[i]), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                if (result > 0)
                {
                    Message = "DeleteSuccess";
                }
            }

            // The JsonMessage is turned into text with ToString, so the caller receives a finished
            // JSON string. The string-returning task methods in this class end the same way, with
            // Data holding the last insert result.
            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();

        }
        #endregion

        #region 读取时间
        /// <summary>
        /// 读取时间
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string ReaderTimes(string DeviceIDS)
        {
            // result keeps only the id from the last insert. With ids "3,4", the returned Data is
            // the task id created for device 4.
            int result = 0;
            string Message = "读取时间失败";

            // One model is built once and reused for every device. Each pass changes only
            // DeviceSerialNumber, DeviceID and TaskSetTime, so every device receives the same
            // payload.
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "RDateTime";
            model.TaskName = "读取时间";
            // In this class ActionType is false only for the read commands: time, version, offline
            // records, port state and permission info. Every other command sets it to true.
            model.ActionType = false;
            model.TaskStatus = 0;
            // The one-column, one-row table is serialized as a TabCommand array with a single
            // DateTime entry. Here the value is left empty, whereas WriteTimes puts the current
            // time in the same column.
            DataTable dtCommand = new DataTable("TabCommand");
            dtCommand.Columns.Add("DateTime", Type.GetType("System.String"));
            dtCommand.Rows.Add("");
            model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);

            // Each comma-separated piece goes through PublicMethod.GetInt, so the array has one
            // entry per piece, empty pieces included.
            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                // Each device id needs a serial-number row. For an unknown id the table comes back
                // empty and Rows[0] throws. Nothing in this method catches that, so the exception
                // ends the call without a result message.
                DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                // The timestamp is taken inside the loop, so devices handled later receive later
                // TaskSetTime values.
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");

            }

            // The success message depends only on the final insert, not on how many devices
            // succeeded.
            if (result > 0)
            {
                Message = "读取时间成功";

            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 设置时间
        /// <summary>
        /// 设置时间
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string WriteTimes(string DeviceIDS)
        {
            int result = 0;
            string Message = "设置时间失败";

            // Built once and reused, like the read command above. Only the per-device fields
            // change inside the loop.
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SDateTime";
            model.TaskName = "设置时间";
            // ActionType is true because SDateTime carries a value for the device to apply.
            model.ActionType = true;
            model.TaskStatus = 0;
            DataTable dtCommand = new DataTable("TabCommand");
            dtCommand.Columns.Add("DateTime", Type.GetType("System.String"));
            // The current time is captured once, before the loop. Every device in the list is sent
            // the same time string, even though each task gets its own TaskSetTime stamp.
            dtCommand.Rows.Add(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);

            // Parsing follows the same GetInt rule as ReaderTimes, one id per comma-separated
            // piece.
            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");

            }

            if (result > 0)
            {
                Message = "设置时间成功。";

            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 设置门互锁
        /// <summary>
        /// 设置门互锁
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string DoorInterlock(string DeviceIDS)
        {
            int result = 0;
            string Message = "设置门互锁成功。";

            // Unlike the time commands, the payload depends on the device, so TaskContents is
            // rebuilt inside the loop rather than once before it.
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "Interlock";
            model.TaskName = "设置门互锁";
            model.TaskStatus = 0;
            model.ActionType = true;


            // Devices are handled in list order, and result keeps the id of the last one.
            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // TaskContents is cleared first on every pass. Without this, a device with no
                // interlock rows would inherit the previous device's payload through the shared
                // model.
                model.TaskContents = null;
                // Interlock rows are read from DoorMutualLockDal for just this device.
                DataTable dtDoorInterlock = DoorMutualLockDal.Instance.GetDoorMutualLockBy(DeviceIDList[i]);
                if (dtDoorInterlock.Rows.Count > 0)
                {
                    // The rows are serialized as a TabDoorMutualLock array. The next step replaces
                    // every True and False text in that JSON with 1 and 0.
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabDoorMutualLock", dtDoorInterlock);
                    // A device with no interlock rows is queued with null TaskContents.
                    model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                }
                // A task is inserted on every pass, even when TaskContents is null, so every
                // listed device gets an Interlock task.
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            }

            if (result > 0)
            {
                Message = "设置门互锁成功。";

            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();

        }
        #endregion

        #region 读取设备当前版本
        /// <summary>
        /// 读取设备当前版本
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string DeviceVersion(string DeviceIDS)
        {
            int result = 0;
            string Message = "读取版本成功。";

            // A read request built once for all devices. Only the device fields change per pass.
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "RVersion";
            model.TaskName = "读取版本";
            model.ActionType = false;
            model.TaskStatus = 0;
            DataTable dtCommand = new DataTable("TabCommand");
            // The AppVersion value is sent empty, using the same single-row TabCommand shape as
            // the other read commands.
            dtCommand.Columns.Add("AppVersion", Type.GetType("System.String"));
            dtCommand.Rows.Add("");
            model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);


            // Parsing follows the same GetInt rule as the other list methods.
            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            }
            if (result > 0)
            {
                Message = "读取版本成功。";

            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 设备重启
        /// <summary>
        /// 设备重启
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string DeviceReset(string DeviceIDS, string Pwd)
        {
            int result = 0;
            // Message holds short keys (ResetNo, ResetOk, IsLoginPwd) rather than display text.
            // Callers are expected to map these keys to what they show.
            string Message = "ResetNo";

            // The reset is queued only when Pwd equals LoginUtil._user.PassWord. On a mismatch no
            // task is created, result stays 0, Success is false and the message is IsLoginPwd.
            if (Pwd == LoginUtil._user.PassWord)
            {

                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "Reset";
                model.TaskName = "设备重启";
                model.ActionType = true;
                model.TaskStatus = 0;
                DataTable dtCommand = new DataTable("TabCommand");
                // The payload is just the ResetDevice key with an empty value. The TaskCommand
                // Reset is what sets this task apart from the other TabCommand tasks.
                dtCommand.Columns.Add("ResetDevice", Type.GetType("System.String"));
                dtCommand.Rows.Add("");
                model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);

                // Device ids are parsed only after the password check passes, so a wrong password
                // never touches the device list.
                int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
                for (int i = 0; i < DeviceIDList.Length; i++)
                {
                    DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
                if (result > 0)
                {
                    Message = "ResetOk";

                }
            }
            else
            {
                Message = "IsLoginPwd";
            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 写入布撤防状态
        /// <summary>
        /// 写入布撤防状态
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public void HXTTSetAlarm(string DeviceIDS, bool isSet)
        {
            // Both arming and disarming queue the same SepcArmChangeHXTTAF command with the same
            // empty payload. isSet changes only TaskName.
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SepcArmChangeHXTTAF";
            model.TaskName = isSet == true ? "示例客户布防" : "示例客户撤防";
            model.ActionType = true;
            model.TaskStatus = 0;
            DataTable dtCommand = new DataTable("TabCommand");
            dtCommand.Columns.Add("SepcArmChangeHXTTAF", Type.GetType("System.String"));
            dtCommand.Rows.Add("");
            model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);

            // The same GetInt parsing as the other list methods. One task is queued per listed
            // device.
            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The method returns nothing, and each insert result is dropped, so callers get no
                // count or id back.
                DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            }
        }
        #endregion

        #region 清除485读头地址
        /// <summary>
        /// 清除485读头地址
        /// </summary>
        /// <param name="DeviceIDS">设备ID串</param>
        /// <returns></returns>
        public string Clean485Reader(string DeviceIDS, string Pwd, string content)
        {
            int result = 0;
            // Message uses the short keys Faild, Success and IsLoginPwd.
            string Message = "Faild";

            // The same login-password check as DeviceReset. A mismatch queues nothing.
            if (Pwd == LoginUtil._user.PassWord)
            {

                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "Clean485Reader";
                model.TaskName = "清除485读头地址";
                model.ActionType = true;
                model.TaskStatus = 0;
                // content is stored exactly as given, with no JSON wrapping here. The caller must
                // supply the full TaskContents text.
                model.TaskContents = content;

                // Every listed device receives the same content string.
                int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
                for (int i = 0; i < DeviceIDList.Length; i++)
                {
                    DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
                if (result > 0)
                {
                    Message = "Success";

                }
            }
            else
            {
                Message = "IsLoginPwd";
            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 设备复位
        public string ResetPeripheral(string DeviceIDS, string Pwd, int ResetEvent)
        {
            int result = 0;
            // Message keys here are ResetPeripheralNo, ResetPeripheralOk and IsLoginPwd.
            string Message = "ResetPeripheralNo";

            // The password check gates the whole operation, as in DeviceReset.
            if (Pwd == LoginUtil._user.PassWord)
            {

                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "ResetPeripheral";
                model.TaskName = "设备复位";
                model.ActionType = true;
                model.TaskStatus = 0;
                DataTable dtCommand = new DataTable("TabCommand");
                dtCommand.Columns.Add("ResetPeripheralDevice", Type.GetType("System.String"));
                // The int ResetEvent is stored in a string column, and the DataTable keeps it as
                // text. ResetEvent 3 is sent as "3".
                dtCommand.Rows.Add(ResetEvent);
                model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);

                int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
                for (int i = 0; i < DeviceIDList.Length; i++)
                {
                    DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
                if (result > 0)
                {
                    Message = "ResetPeripheralOk";

                }
            }
            else
            {
                Message = "IsLoginPwd";
            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 命令交互下发用户数据
        public bool DownLoadUserInfo(string ftpIp, string devID, string sn)
        {
            // ftpIp is placed as given at the start of the single downloadFileToBoard value,
            // followed by the fixed file name and target folder. The JSON is built by string
            // concatenation, not by a serializer.
            string content = @"{""TabCommand"":[{""downloadFileToBoard"":""" + ftpIp + ",AccSysData.db,/mnt/data/\"}]}";
            var model = new DeviceTaskModel();
            // The task is queued under the DoorControl command, with the download entry as its
            // TabCommand payload.
            model.TaskCommand = "DoorControl";
            model.ActionType = true;
            model.TaskStatus = 0;
            model.DeviceSerialNumber = sn;
            // Convert.ToInt32 throws on a non-numeric devID. The serial number is taken from sn
            // rather than looked up from the device list.
            model.DeviceID = Convert.ToInt32(devID);
            model.TaskName = "下载用户数据";
            model.TaskContents = content;
            model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var id = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            // Returns true only when the insert yields a positive id.
            return id > 0;
        }
        #endregion

        #region 开关门操作
        /// <summary>
        /// 开关门操作
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="DoorNOS"></param>
        /// <param name="OperateStatus">开启 0 =关闭 驱动时长</param>
        /// <returns></returns>
        public string DoorControl(string DeviceID, string DoorNOS, int OperateStatus, string DoorNameS)
        {
            int result = 0;
            // Message starts as the key DoorControlNo. When the last door's insert succeeds, it
            // becomes the list of task names plus the success text.
            string Message = "DoorControlNo";
            string TaskName = string.Empty;

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "DoorControl";
            model.ActionType = true;
            model.TaskStatus = 0;
            string TaskNames = string.Empty;
            // The serial number is looked up once, because every door here belongs to the one
            // DeviceID. The model is then reused for each door.
            DataTable dtDeviceSerialNumber = DeviceListDal.Instance.GetDeviceSerialNumberBy(Convert.ToInt32(DeviceID));
            model.DeviceSerialNumber = dtDeviceSerialNumber.Rows[0]["DeviceSerialNumber"].ToString();
            model.DeviceID = Convert.ToInt32(DeviceID);

            #region 设置名称
            // DoorNOS and DoorNameS are parallel lists: the i-th name labels the i-th door.
            // DoorNameS needs at least as many entries as DoorNOS, or doorNames[i] throws.
            string[] arr = DoorNOS.Split(',');
            string[] doorNames = DoorNameS.Split(',');
            int[] DoorIDList = arr.Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DoorIDList.Length; i++)
            {
                // OperateStatus 0 labels the task as a remote close and 65535 as a remote open.
                // Any other value is labelled as an open with that many seconds of drive time, so
                // status 5 puts 5 into the drive-time phrase after the door name.
                if (OperateStatus == 0)
                {
                    TaskName = string.Format(doorNames[i].ToString() + "，" + "远程关门");
                }
                else if (OperateStatus == 65535)
                {
                    TaskName = string.Format(doorNames[i].ToString() + "，" + "远程开门");
                }
                else
                {
                    TaskName = string.Format(doorNames[i].ToString() + "，" + "远程开门，驱动时长{0}秒", OperateStatus);

                }
                #endregion
                // TaskName changes per door, so each queued task and its log entry carry that
                // door's own label.
                model.TaskName = TaskName;
                DataTable dtCommand = new DataTable("TabCommand");
                dtCommand.Columns.Add("DoorControl", Type.GetType("System.String"));
                // The TabCommand entry is "door,status". Door 2 with OperateStatus 5 is sent as
                // "2,5", and each door gets its own task.
                dtCommand.Rows.Add(string.Format("{0},{1}", DoorIDList[i], OperateStatus));
                model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);

                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // One insert per door. result keeps the last door's id, which decides Data and
                // Success in the reply.
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                LogBll<DeviceTaskModel> log = new LogBll<DeviceTaskModel>();
                // TaskID is copied from the insert result before logging, so the log entry points
                // at the task just queued.
                model.TaskID = result;
                log.AddLog(model, "远程开关门");
                // TaskNames collects every door's label, one per line. On success it is put in
                // front of the success text.
                TaskNames += TaskName + "\n";
            }
            if (result > 0)
            {

                Message = TaskNames + "\n" + "设置成功。";
            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion
        #region 强制常闭、强制常开、解除常开常闭
        /// <summary>
        /// 强制常闭、强制常开、解除常开常闭
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="DoorNOS"></param>
        /// <param name="OperateStatus">0 常闭 1 常开 其他 解除常开常闭</param>
        /// <returns></returns>
        public string ForceControl(string DeviceID, string DoorNOS, int OperateStatus, string DoorNameS)
        {
            int result = 0;
            string Message = "ForceControlNo";
            string TaskName = string.Empty;
            DeviceTaskModel model = new DeviceTaskModel();
            // ForceControl tasks reuse one model for every door of the device, as DoorControl
            // does.
            model.TaskCommand = "ForceControl";
            model.ActionType = true;
            model.TaskStatus = 0;
            string TaskNames = string.Empty;
            // A single serial lookup covers every door, since all doors share DeviceID.
            DataTable dtDeviceSerialNumber = DeviceListDal.Instance.GetDeviceSerialNumberBy(Convert.ToInt32(DeviceID));
            model.DeviceSerialNumber = dtDeviceSerialNumber.Rows[0]["DeviceSerialNumber"].ToString();
            model.DeviceID = Convert.ToInt32(DeviceID);
            #region 设置名称
            // Door numbers and names are paired by index, so the names list must be at least as
            // long as the number list.
            string[] arr = DoorNOS.Split(',');
            string[] doorNames = DoorNameS.Split(',');
            int[] DoorIDList = arr.Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DoorIDList.Length; i++)
            {
                // OperateStatus 0 labels a forced-closed task and 1 a forced-open task. Any other
                // value is labelled as releasing both states. The raw number is still what goes
                // into the payload.
                if (OperateStatus == 0)
                {
                    TaskName = string.Format(doorNames[i].ToString() + "，" + "强制常闭");
                }
                else if (OperateStatus == 1)
                {
                    TaskName = string.Format(doorNames[i].ToString() + "，" + "强制常开");
                }
                else
                {
                    TaskName = string.Format(doorNames[i].ToString() + "，" + "解除常开常闭状态");

                }
                #endregion


                model.TaskName = TaskName;
                DataTable dtCommand = new DataTable("TabCommand");
                dtCommand.Columns.Add("ForceControl", Type.GetType("System.String"));
                // The payload is "door,status", as in DoorControl: door 1 with status 1 gives
                // "1,1".
                dtCommand.Rows.Add(string.Format("{0},{1}", DoorIDList[i], OperateStatus));
                model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // result is overwritten per door, so the reply reflects the last door's insert.
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                LogBll<DeviceTaskModel> log = new LogBll<DeviceTaskModel>();
                model.TaskID = result;
                // Log entries for this method use the fixed tag QZCKBM rather than the task name.
                log.AddLog(model, "QZCKBM");
                TaskNames += TaskName + "\n";
            }
            if (result > 0)
            {
                Message = TaskNames + "\n" + "设置成功。";
            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion
        #region 设置权限组
        /// <summary>
        /// 设置权限组
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetCompetence(int DeviceID, string empIds = "")
        {
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetCompetence";
            model.TaskName = "设置权限组";
            model.ActionType = true;
            model.TaskStatus = 0;
            // result stays 0 when neither row set is found. In that case no task is queued and
            // nothing is logged.
            int result = 0;

            //该设备配置 权限组人员
            DataTable dtCompetence = DeviceCompetenceListDal.Instance.GetDeviceCompetenceListBy(DeviceID, 0, empIds);
            // The type argument 0 here and 1 in the later query select two separate row sets. Each
            // non-empty set becomes its own SetCompetence task.
            if (dtCompetence.Rows.Count > 0)
            {
                // The permission rows are serialized as a TabPermission array, with True and False
                // text replaced by 1 and 0.
                model.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", dtCompetence);
                model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                // The serial lookup sits inside each branch. A device id with no row makes Rows[0]
                // throw, and this method does not catch that.
                DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                LogBll<DeviceTaskModel> log = new LogBll<DeviceTaskModel>();
                model.TaskID = result;
                // Each queued task is written to the operation log with its own TaskName.
                log.AddLog(model, model.TaskName);
            }

            //该设备配置 个人权限组
            DataTable dtCompetenceByDevice = DeviceCompetenceListDal.Instance.GetDeviceCompetenceListBy(DeviceID, 1, empIds);
            if (dtCompetenceByDevice.Rows.Count > 0)
            {
                // The model is shared, so the second task's name is the first name with the
                // personal suffix appended. Its TaskID is replaced by the new insert before
                // logging.
                string taskName = model.TaskName;
                model.TaskName = taskName + "-个人";
                model.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", dtCompetenceByDevice);
                model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                LogBll<DeviceTaskModel> log = new LogBll<DeviceTaskModel>();
                model.TaskID = result;
                log.AddLog(model, model.TaskName);

            }



            // Returns the last inserted id. That is the personal task's id when both sets have
            // rows, the first task's id when only the first set does, and 0 when neither does.
            return result;
        }
        #endregion

        #region 设置权限组子表1
        /// <summary>
        /// 设置权限组子表1
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetCompetenceChild1(int DeviceID, string empIds = "")
        {
            // Any exception is logged and reported as 0, so batch callers such as SetAllParameter
            // carry on with their next step.
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetCompetence";
                model.TaskName = "设置权限组";
                model.TaskName += "-权限组子表1";
                model.ActionType = true;//下载
                model.TaskStatus = 0;
                // Employee type 0 is processed before type 1, the same order SetCompetence uses
                // for its two queries.
                int[] empTypes = new int[] { 0, 1 };
                int result = 0;
                foreach (var empType in empTypes)
                {
                    // taskName is read from the shared model on each pass. Type 0 never changes
                    // the name, so the personal suffix is appended exactly once, on type 1.
                    var taskName = model.TaskName;
                    if (empType == 1)
                    {
                        model.TaskName = taskName + "-个人";
                    }
                    // A fresh list per type keeps type 0 entries out of the type 1 payload.
                    List<object> tabPermInfoList = new List<object>();
                    // Child-table rows are fetched per device and type. The third argument 1 and
                    // the employee filter are passed through to the DAL unchanged.
                    DataTable dtPermissChild1 = DeviceCompetenceListDal.Instance.GetDeviceCompetenceListByPermChild(DeviceID, empType, 1, empIds);
                    if (dtPermissChild1.Rows.Count > 0)
                    {
                        // Each row is flattened into one entry per column other than PermChild1. A
                        // row with PermChild1 "A" and columns X=1 and Y=2 yields two entries, {A,
                        // X, 1} and {A, Y, 2}, as PermChild1, FieldName and FieldValue.
                        foreach (DataRow row in dtPermissChild1.Rows)
                        {
                            var permChild1 = ConvertHelper.ToString(row["PermChild1"], "");
                            foreach (DataColumn col in dtPermissChild1.Columns)
                            {
                                // Both sides are lowercased before the comparison, so the key
                                // column is skipped whatever its casing.
                                if (col.ColumnName.ToLower() != "PermChild1".ToLower())
                                {
                                    tabPermInfoList.Add(new { PermChild1 = permChild1, FieldName = col.ColumnName, FieldValue = row[col.ColumnName] });
                                }
                            }
                        }
                        var jsonString = JSONhelper.ToJson(tabPermInfoList);
                        // The serialized list is wrapped under TabPermChild by string
                        // concatenation rather than by serializing a wrapper object.
                        model.TaskContents = "{\"TabPermChild\":" + jsonString + "}";
                        DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                        model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                        model.DeviceID = DeviceID;
                        model.TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                        LogBll<DeviceTaskModel> log = new LogBll<DeviceTaskModel>();
                        model.TaskID = result;
                        log.AddLog(model, model.TaskName);

                    }

                }
                // Returns the id of the last insert: the type 1 task when both types had rows, or
                // 0 when neither did.
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("SetCompetenceChild1", ex);
                return 0;
            }
        }
        #endregion

        #region 设置周编程
        /// <summary>
        /// 设置周编程
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetWeek(int DeviceID)
        {
            // Exceptions, including a missing serial-number row, are logged and reported as 0
            // instead of being rethrown.
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetWeek";
                model.TaskName = "设置周编程";
                model.ActionType = true;
                model.TaskStatus = 0;

                // Week rows are read per device. When there are none, an empty TabWeek array is
                // still queued rather than skipping the device.
                DataTable dt = WeekListDal.Instance.GetWeekListBy(DeviceID);
                if (dt.Rows.Count > 0)
                {
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabWeek", dt);
                }
                else
                {
                    model.TaskContents = "{\"TabWeek\":[]}";
                }
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The new task id is returned directly. SetCompetenceList and SetAllParameter
                // store it in their shared result.
                int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("SetWeek", ex);
                return 0;
            }
        }
        #endregion

        #region 设置假日编程
        /// <summary>
        /// 设置假日编程
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetHoliday(int DeviceID)
        {
            // Errors are logged under SetHoliday and turned into 0, the same way SetWeek handles
            // them.
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetHoliday";
                model.TaskName = "设置假日编程";
                model.ActionType = true;
                model.TaskStatus = 0;

                // Holiday rows get the same True/False to 1/0 rewrite as the other table payloads.
                // An empty set is sent as an empty TabHoliday array.
                DataTable dt = HolidayListDal.Instance.GetHolidayListBy(DeviceID);
                if (dt.Rows.Count > 0)
                {
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabHoliday", dt);
                    model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                }
                else
                {
                    model.TaskContents = "{\"TabHoliday\":[]}";
                }
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The holiday task id is what SetCompetenceList keeps for each device, because
                // this is its last call.
                int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("SetHoliday", ex);
                return 0;
            }
        }
        #endregion

        #region 资金集中监管-远程短信 需要 SMSPermCtrl 输出
        /// <summary>
        /// 资金集中监管-远程短信 需要 SMSPermCtrl 输出
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="doorNos"></param>
        /// <returns></returns>
        public bool SetSMSPermCtrl(int DeviceID, string doorNos)
        {
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SMSPermCtrl";
                model.TaskName = "短信控制下班时段的开门";
                model.ActionType = true;
                model.TaskStatus = 0;

                DataTable dtCommand = new DataTable("TabCommand");
                dtCommand.Columns.Add("SMSPermCtrl", Type.GetType("System.String"));
                // doorNos goes into the single SMSPermCtrl value unchanged, so a list such as
                // "1,3" is sent as that text.
                dtCommand.Rows.Add(string.Format("{0}", doorNos));
                model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);

                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The insert result is not checked. A return of true means only that no exception
                // was raised along the way.
                DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("DeviceTaskBll-SetSMSPermCtrl", ex);
                return false;
            }
        }
        #endregion

        #region 下载用户权限-批量
        #region 下载用户权限 ： 权限组、周编程、假日编程
        /// <summary>
        /// 下载用户权限
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetCompetenceList(string DeviceIDS)
        {
            int result = 0;
            // Message keys here are SetCompetenceNo, SetNo plus the exception text, and
            // SetCompetenceOk.
            string Message = "SetCompetenceNo";

            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                // Each device gets its own ambient transaction. Its three inserts commit only if
                // Complete runs, and disposing the scope without Complete rolls that device's work
                // back.
                using (TransactionScope scope = new TransactionScope())
                {
                    try
                    {
                        // Permission groups, week and holiday are queued in that order. result is
                        // overwritten each time, so the value that counts in the end is the
                        // SetHoliday id of the last device.
                        result = SetCompetence(DeviceIDList[i]);
                        result = SetWeek(DeviceIDList[i]);
                        result = SetHoliday(DeviceIDList[i]);


                        // Complete must come after all three calls, so a throw from any of them
                        // leaves this device's scope uncompleted.
                        scope.Complete();
                    }
                    catch (Exception ex)
                    {
                        // A failing device sets the message and the loop moves on. When the final
                        // result is positive, the message is still replaced with SetCompetenceOk.
                        Message = "SetNo" + ex.Message;
                        continue;
                    }
                }


            }
            if (result > 0)
            {
                Message = "SetCompetenceOk";

            }
            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 下载设备参数 和 下载用户权限 ： 权限组、周编程、假日编程
        /// <summary>
        /// 下载设备参数 和 下载用户权限 ： 权限组、周编程、假日编程
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetAllParameter(string DeviceIDS)
        {
            int result = 0;
            string Message = "SetAllParameter";


            // Same GetInt parsing as elsewhere. Each device is processed in its own suppressed
            // scope.
            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                // succCount counts the steps started for the current device and goes into the
                // error text. It is reset to 0 for each device.
                int succCount = 0;
                // Suppress keeps these inserts out of any surrounding transaction. Each queued
                // task stands on its own, and Complete has no rollback effect here.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    try
                    {
                        succCount++;
                        // The steps run in a fixed order: clock mode, door parameters,
                        // custom-input states, door time zones, the banking-only permission child
                        // table, week, holiday, event linkage, interlock, the banking-only
                        // non-remote periods, and finally the arming-only settings.
                        result = SetClockModeBy(DeviceIDList[i]);//设置校时模式
                        succCount++;
                        result = SetDoorListBy(DeviceIDList[i]);//设置门参数
                        succCount++;
                        result = SetValidStateToUserInBy(DeviceIDList[i]);//设置自定义输入有效状态

                        succCount++;
                        result = SetDoorTimeZoneBy(DeviceIDList[i]);

                        succCount++;
                        // The ConfigHelper version checks decide which optional steps run, and
                        // they are read again for every device.
                        if (ConfigHelper.IsBankingVersion())
                        {
                            result = SetCompetenceChild1(DeviceIDList[i]);
                        }

                        succCount++;
                        result = SetWeek(DeviceIDList[i]);//设置周编程
                        succCount++;
                        result = SetHoliday(DeviceIDList[i]);//设置假日编程
                        succCount++;
                        // SetEventLinkageBy has no catch of its own, so a failure there lands in
                        // this method's catch with the position count.
                        result = SetEventLinkageBy(DeviceIDList[i]);//设置事件联动
                        succCount++;
                        result = DoorInterlockBy(DeviceIDList[i]);//设置门互锁
                        succCount++;
                        if (ConfigHelper.IsBankingVersion())
                        {
                            // Its returned JSON text is not kept, so result still holds the
                            // interlock task id at this point.
                            SetDoorNoRemoteTime(DeviceIDList[i].ToString());//设置非远程确认开门时段
                        }
                        succCount++;
                        // On the arming version the two DeviceTaskDoorListBll calls run with
                        // false, and each of their results overwrites result.
                        if (ConfigHelper.IsArmingVersion())//布防版本时,设置布撤防功能页的相关参数
                        {
                            result = DeviceTaskDoorListBll.Instance.SetAutoArming(DeviceIDList[i], false);
                            succCount++;
                            result = DeviceTaskDoorListBll.Instance.SetArmingHint(DeviceIDList[i], false);
                            succCount++;
                        }

                        // The device name only feeds the operation log. A device that cannot be
                        // found is logged with an empty name.
                        var device = DeviceListBll.Instance.GetById(DeviceIDList[i]);
                        var deviceName = device == null ? string.Empty : device.DeviceName;

                        OperateLogBll.Log("设置全部参数", deviceName, OperationType.Other);
                        scope.Complete();
                    }
                    catch (Exception ex)
                    {
                        // The error text includes succCount. For example, pos3 means the exception
                        // arose after the third increment, during the custom-input state step.
                        Message = "SetAllParameter " + ex.Message + " pos" + succCount;
                        continue;
                    }
                }


            }
            // When the final result is positive the message is replaced with the success text,
            // even if an earlier device recorded an error.
            if (result > 0)
            {
                Message = "设置成功。";

            }
            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();

        }
        #endregion

        #region 设置校时模式
        /// <summary>
        /// 设置校时模式
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetClockModeBy(int DeviceID)
        {
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetClockMode";
                model.TaskName = "设置校时模式&&3G功能开关";
                model.ActionType = true;
                model.TaskStatus = 0;
                // GetAdjustClockModeBy returns device parameter columns. Each recognised column
                // name becomes a single-property object, and unrecognised columns are dropped.
                DataTable dt = DeviceListDal.Instance.GetAdjustClockModeBy(DeviceID);
                List<object> tabDevParametersList = new List<object>();
                // With more than one row, every row adds its own entries, row by row and column by
                // column, into one flat list.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        string NameString = dt.Columns[j].ColumnName;
                        string ValueString = dt.Rows[i][dt.Columns[j].ColumnName].ToString();
                        switch (NameString)
                        {
                            case "AdjustClockMode": tabDevParametersList.Add(new { AdjustClockMode = ValueString }); break;//校时模式
                            case "NtpServerDomain": tabDevParametersList.Add(new { NtpServerDomain = ValueString }); break; //时间服务器域名
                            case "NtpServerIP": tabDevParametersList.Add(new { NtpServerIP = ValueString }); break; //时间服务器IP
                            case "NtpAdjustInterval": tabDevParametersList.Add(new { NtpAdjustInterval = ValueString }); break;//时间服务器校时间隔
                            case "Net3GEnable": tabDevParametersList.Add(new { Net3GEnable = ValueString }); break;//3G功能
                            // These entries are added only on the banking version. Otherwise the
                            // case just breaks without adding anything.
                            case "PermServiceCtrlFuncEnable":
                                if (ConfigHelper.IsBankingVersion())
                                {
                                    tabDevParametersList.Add(new { PermServiceCtrlFuncEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;//权限集中监管功能
                                }
                                break;
                            case "GlobalPermServerEnable":
                                if (ConfigHelper.IsBankingVersion())
                                {
                                    tabDevParametersList.Add(new { GlobalPermServerEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;  //远程权限
                                }
                                break;
                            case "AntiPassbackEnable": if (ConfigHelper.IsBankingVersion())
                                {
                                    tabDevParametersList.Add(new { AntiPassbackEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;  //反潜回功能
                                }
                                break;
                            case "RS485Port1Type": if (ConfigHelper.IsBankingVersion())
                                {
                                    tabDevParametersList.Add(new { RS485Port1Type = ConvertHelper.ToInt32(ValueString, 0) }); break;//rs485端口1类型
                                }
                                break;
                            case "InvalidCardMaxCnt":
                                // From here on most values are parsed with ConvertHelper.ToInt32,
                                // with 0 as the default argument, so they go out as numbers
                                // instead of text.
                                tabDevParametersList.Add(new { InvalidCardMaxCnt = ConvertHelper.ToInt32(ValueString, 0) }); break;//非法刷卡限次
                            case "InvalidCardInterval":
                                tabDevParametersList.Add(new { InvalidCardInterval = ConvertHelper.ToInt32(ValueString, 0) }); break;//非法刷卡有效时间
                            // This group uses PublicMethod.GetInt instead of ConvertHelper, but
                            // still sends numbers.
                            case "AntiPassbackMethod": tabDevParametersList.Add(new { AntiPassbackMethod = PublicMethod.GetInt(ValueString) }); break; //反潜回方式
                            case "DisableAllBtn": tabDevParametersList.Add(new { DisableAllBtn = PublicMethod.GetInt(ValueString) }); break; //屏蔽所有按钮
                            case "DisableAllUserInput": tabDevParametersList.Add(new { DisableAllUserInput = PublicMethod.GetInt(ValueString) }); break; //屏蔽所有自定义输入量
                            case "DisableAllReaderInput": tabDevParametersList.Add(new { DisableAllReaderInput = PublicMethod.GetInt(ValueString) }); break; //屏蔽所有读头量
                            case "DisableSensorInput": tabDevParametersList.Add(new { DisableSensorInput = PublicMethod.GetInt(ValueString) }); break; //屏蔽传感器输入量
                            case "WeigendDynCode": tabDevParametersList.Add(new { WeigendDynCode = PublicMethod.GetInt(ValueString) }); break;//韦根动态读卡模式
                            case "ReportUserOutputSta": tabDevParametersList.Add(new { ReportUserOutputSta = PublicMethod.GetInt(ValueString) }); break;//上报输出状态给服务器
                            // The SMS settings are passed on as raw text, without integer parsing.
                            case "SMSPermEnable": //资金集中管理 && 短信开锁/验证码开门
                                tabDevParametersList.Add(new { SMSPermEnable = ValueString }); break;
                            case "SMSValidDura":
                                tabDevParametersList.Add(new { SMSValidDura = ValueString }); break;
                            // The five arming entries appear only when ConfigHelper reports the
                            // arming version.
                            case "ArmingEnable":
                                if (ConfigHelper.IsArmingVersion())
                                {
                                    tabDevParametersList.Add(new { ArmingEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;
                                }
                                break;
                            case "AutoArmingEnable":
                                if (ConfigHelper.IsArmingVersion())
                                {
                                    tabDevParametersList.Add(new { AutoArmingEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;
                                }
                                break;
                            case "ArmingHintInterval":
                                if (ConfigHelper.IsArmingVersion())
                                {
                                    tabDevParametersList.Add(new { ArmingHintInterval = ConvertHelper.ToInt32(ValueString, 0) }); break;
                                }
                                break;
                            case "ArmingPermOpenDoor":
                                if (ConfigHelper.IsArmingVersion())
                                {
                                    tabDevParametersList.Add(new { ArmingPermOpenDoor = ConvertHelper.ToInt32(ValueString, 0) }); break;
                                }
                                break;
                            case "ArmingBtnLongPressSec":
                                if (ConfigHelper.IsArmingVersion())
                                {
                                    tabDevParametersList.Add(new { ArmingBtnLongPressSec = ConvertHelper.ToInt32(ValueString, 0) }); break;
                                }
                                break;
                            case "PrinterEnable":
                                tabDevParametersList.Add(new { PrinterEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;
                            case "EleLinkEnable":
                                tabDevParametersList.Add(new { EleLinkEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;
                            case "EleInMaxSec":
                                tabDevParametersList.Add(new { EleInMaxSec = ConvertHelper.ToInt32(ValueString, 0) }); break;
                            case "AutoArmingInterval":
                                tabDevParametersList.Add(new { AutoArmingInterval = ConvertHelper.ToInt32(ValueString, 0) }); break;
                            case "HardMutualLockEn": tabDevParametersList.Add(new { HardMutualLockEn = ConvertHelper.ToInt32(ValueString, 0) }); break;//硬件互锁
                            case "AlarmDamageEn": tabDevParametersList.Add(new { AlarmDamageEn = ConvertHelper.ToInt32(ValueString, 0) }); break; //防拆报警
                            case "SpecialD4Enable": tabDevParametersList.Add(new { SpecialD4Enable = ConvertHelper.ToInt32(ValueString, 0) }); break;//韦根卡D4增强功能。
                            case "RS485Port2Type": if (ConfigHelper.IsBankingVersion())
                                {
                                    tabDevParametersList.Add(new { RS485Port2Type = ConvertHelper.ToInt32(ValueString, 0) }); break;//输出类型
                                }
                                break;
                            case "RS485Port3Type":if (ConfigHelper.IsBankingVersion())
                                {
                                    tabDevParametersList.Add(new { RS485Port3Type = ConvertHelper.ToInt32(ValueString, 0) }); break;//输出类型
                                }
                                break;
                            case "DamageBeepFunc": tabDevParametersList.Add(new { DamageBeepFunc = ConvertHelper.ToInt32(ValueString, 0) }); break;//防拆开关
                            case "MultiAntiPassEnable": tabDevParametersList.Add(new { MultiAntiPassEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;//多组反潜回
                            case "SensorBtnToUserInEnable": tabDevParametersList.Add(new
                            {
                                SensorBtnToUserInEnable = ConvertHelper.ToInt32(ValueString, 0)
                            }); break;//传感器取出按钮联动自定义输入量
                            // VoiceMode emits two entries: the mode itself and voiceDefaultVol.
                            // voiceDefaultVol is 0 when the text is "0" and 1 for anything else,
                            // so "2" gives VoiceMode 2 and voiceDefaultVol 1.
                            case "VoiceMode":
                                tabDevParametersList.Add(new { VoiceMode = ConvertHelper.ToInt32(ValueString, 0) });
                                tabDevParametersList.Add(new { voiceDefaultVol = ValueString == "0" ? 0 : 1 });
                                break;//语音开关
                            case "ElecMotorDoorMode": tabDevParametersList.Add(new { ElecMotorDoorMode = ConvertHelper.ToInt32(ValueString, 0) }); break;//电磁锁电动门模式
                            case "VoiceSpecial": tabDevParametersList.Add(new { VoiceSpecial = ConvertHelper.ToInt32(ValueString, 0) }); break;//语音播报使能寄存器 
                            // IsPinOnly is sent under the key tabKeyWiegand with the meaning
                            // inverted: a true result from ToBool gives 0 and false gives 1.
                            case "IsPinOnly": tabDevParametersList.Add(new { tabKeyWiegand = ConvertHelper.ToBool(ValueString, false) ? 0 : 1 }); break;//仅支持密令字模式
                            // CheckLockTab is renamed to USBLocalDownload in the payload.
                            case "CheckLockTab": tabDevParametersList.Add(new { USBLocalDownload = ConvertHelper.ToInt32(ValueString, 0) }); break;//USB本地发卡程序上传发卡信息
                            case "LineStateEnable": tabDevParametersList.Add(new { LineStateEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;//线路状态检测使能
                            case "GateModeEnable": tabDevParametersList.Add(new { GateModeEnable = ConvertHelper.ToInt32(ValueString, 0) }); break;//闸机模式
                            case "AntiPassEnableDLSX": tabDevParametersList.Add(new { AntiPassEnableDLSX = ConvertHelper.ToInt32(ValueString, 0) }); break;//反潜回模式--(卡密混合)
                            case "SpecialWiganOpenDoorFlag": tabDevParametersList.Add(new { SpecialWiganOpenDoorFlag = ConvertHelper.ToInt32(ValueString, 0) }); break;//特殊韦根开门
                            case "Voice485RepeatReportFlag": tabDevParametersList.Add(new { Voice485RepeatReportFlag = ConvertHelper.ToInt32(ValueString, 0) }); break;//485读头20秒重复读卡语音关闭
                            case "humanCtrlNumber": tabDevParametersList.Add(new { humanCtrlNumber = ConvertHelper.ToInt32(ValueString, 0) }); break;//人员集控号
                            case "humanCtrlRate": tabDevParametersList.Add(new { humanCtrlRate = ConvertHelper.ToInt32(ValueString, 0) }); break;//人员集控率
                            case "specArmingEnterTime": tabDevParametersList.Add(new { specArmingEnterTime = ConvertHelper.ToInt32(ValueString, 0) }); break;//进出延迟时间 

                        }
                    }
                }

                // When no column is recognised, the task is still queued, with empty TaskContents.
                model.TaskContents = string.Empty;
                if (tabDevParametersList.Count > 0)
                {
                    // ListToJson wraps the collected entries under the TabDevParameters name.
                    model.TaskContents = JSONhelper.ListToJson(tabDevParametersList, "TabDevParameters");
                }

                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is logged and 0 returned, which lets SetAllParameter continue to
                // door parameters.
                LogHelper.logger.Error("校时模式&3G开关出错", ex);
                return 0;
            }
        }
        #endregion

        #region 设置门参数
        /// <summary>
        /// 设置门参数
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetDoorListBy(int DeviceID)
        {
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetDoor";
                model.TaskName = "设置门参数";
                model.ActionType = true;
                model.TaskStatus = 0;
                // Door rows are read for the device. Below, the first column is skipped and DoorNo
                // supplies the prefix for each key.
                DataTable dt = DoorListDal.Instance.GetDoorListByDeviceID(DeviceID);
                //由于核电1中间2个门变成一个，这里做特殊处理
                int doorType = DeviceListDal.Instance.GetDoorTypeBy(DeviceID);
                // For door types 9, 10 and 11 with exactly 4, 6 or 8 rows, DriveTime, LockType and
                // SenLevel are moved from higher rows into lower rows before serialization. Any
                // other row count is left as read.
                if (doorType == 9)
                {
                    // Type 9 with four rows: row 1 takes the three values of row 2.
                    if (dt.Rows.Count == 4)//核电1，需要特殊处理
                    {
                        dt.Rows[1]["DriveTime"] = dt.Rows[2]["DriveTime"];
                        dt.Rows[1]["LockType"] = dt.Rows[2]["LockType"];
                        dt.Rows[1]["SenLevel"] = dt.Rows[2]["SenLevel"];
                    }
                }
                else if (doorType == 10)
                {
                    // Type 10 with six rows: row 1 takes row 2's values, then row 2 takes row 4's.
                    // The order matters, because row 2 must be read before it is overwritten.
                    if (dt.Rows.Count == 6)//核电2，需要特殊处理
                    {
                        dt.Rows[1]["DriveTime"] = dt.Rows[2]["DriveTime"];
                        dt.Rows[1]["LockType"] = dt.Rows[2]["LockType"];
                        dt.Rows[1]["SenLevel"] = dt.Rows[2]["SenLevel"];

                        dt.Rows[2]["DriveTime"] = dt.Rows[4]["DriveTime"];
                        dt.Rows[2]["LockType"] = dt.Rows[4]["LockType"];
                        dt.Rows[2]["SenLevel"] = dt.Rows[4]["SenLevel"];
                    }
                }
                else if (doorType == 11 && dt.Rows.Count == 8)
                {
                    // Type 11 with eight rows copies rows 2, 4 and 6 into rows 1, 2 and 3, again
                    // reading each source before it is overwritten.
                    dt.Rows[1]["DriveTime"] = dt.Rows[2]["DriveTime"];
                    dt.Rows[1]["LockType"] = dt.Rows[2]["LockType"];
                    dt.Rows[1]["SenLevel"] = dt.Rows[2]["SenLevel"];

                    dt.Rows[2]["DriveTime"] = dt.Rows[4]["DriveTime"];
                    dt.Rows[2]["LockType"] = dt.Rows[4]["LockType"];
                    dt.Rows[2]["SenLevel"] = dt.Rows[4]["SenLevel"];

                    dt.Rows[3]["DriveTime"] = dt.Rows[6]["DriveTime"];
                    dt.Rows[3]["LockType"] = dt.Rows[6]["LockType"];
                    dt.Rows[3]["SenLevel"] = dt.Rows[6]["SenLevel"];

                }

                bool specialArmingHint = ConfigHelper.IsArmingVersion();//布防模块的防拆信息 为特殊的防拆方式  需要添加特殊判识
                List<string> jsonStringList = new List<string>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // j starts at 1, so the first column of the door table is never sent.
                    for (int j = 1; j < dt.Columns.Count; j++)
                    {
                        string NameString = dt.Columns[j].ColumnName;
                        string ValueString = dt.Rows[i][dt.Columns[j].ColumnName].ToString();
                        // DoorNo is read from every row to build prefixed keys, such as
                        // D2DriveTime for door 2.
                        string DoorNoString = dt.Rows[i][dt.Columns["DoorNo"].ColumnName].ToString();
                        // Each column produces its own one-entry dictionary, serialized
                        // separately. All of them are joined into a single array afterwards.
                        Dictionary<string, object> dicAddString = new Dictionary<string, object>();
                        #region 关键字处理
                        // The base code is reduced by GetEncryptionCode and sent with a second
                        // entry, D{n}WeigendReaderType. That entry is "1" when the reduced code is
                        // "0" and "2" otherwise.
                        if (NameString == "WeigendReaderBaseCode")
                        {
                            string code = GetEncryptionCode(ValueString);

                            dicAddString.Add(string.Format("D{0}{1}", DoorNoString, NameString), code);
                            jsonStringList.Add(JSONhelper.ObjToJson(dicAddString));


                            Dictionary<string, object> weiganTypeDic = new Dictionary<string, object>();
                            weiganTypeDic.Add(string.Format("D{0}WeigendReaderType", DoorNoString), code == "0" ? "1" : "2");
                            jsonStringList.Add(JSONhelper.ObjToJson(weiganTypeDic));
                        }
                        else if (NameString == "D1DynCodeEnable")
                        {
                            // The column name D1DynCodeEnable is re-keyed for each door, so door 3
                            // gets D3DynCodeEnable.
                            dicAddString.Add(string.Format("D{0}{1}", DoorNoString, "DynCodeEnable"), ValueString);
                            jsonStringList.Add(JSONhelper.ObjToJson(dicAddString));
                        }
                        else if (NameString == "EnablenoRemote")
                        {
                            // These period flags are renamed for the device: EnablenoRemote
                            // becomes NoRtConfirmPeriodEnable, EnableOpenTime becomes
                            // OpenPeriodEnable and EnableCloseTime becomes ClosePeriodEnable, each
                            // with the D{n} prefix.
                            dicAddString.Add(string.Format("D{0}{1}", DoorNoString, "NoRtConfirmPeriodEnable"), ValueString);
                            jsonStringList.Add(JSONhelper.ObjToJson(dicAddString));
                        }
                        else if (NameString == "EnableOpenTime")
                        {
                            dicAddString.Add(string.Format("D{0}{1}", DoorNoString, "OpenPeriodEnable"), ValueString);
                            jsonStringList.Add(JSONhelper.ObjToJson(dicAddString));
                        }
                        else if (NameString == "EnableCloseTime")
                        {
                            dicAddString.Add(string.Format("D{0}{1}", DoorNoString, "ClosePeriodEnable"), ValueString);
                            jsonStringList.Add(JSONhelper.ObjToJson(dicAddString));

                        }
                        else if (NameString == "humanCtrlDoorFunc")
                        {
                            // These two keys put the door number after the name instead of using a
                            // D prefix, for example humanCtrlDoorFunc2.
                            dicAddString.Add(string.Format("humanCtrlDoorFunc{0}", DoorNoString), ValueString);
                            jsonStringList.Add(JSONhelper.ObjToJson(dicAddString));
                        }
                        else if (NameString == "doorHumanCardVerify")
                        {
                            dicAddString.Add(string.Format("doorHumanCardVerify{0}", DoorNoString), ValueString);
                            jsonStringList.Add(JSONhelper.ObjToJson(dicAddString));
                        }
                        else
                        {
                            // The remaining columns are matched against the three lists in order.
                            // String values pass as text, boolean values become "0" or "1", and
                            // alarm values are kept only on the arming version.
                            if (DoorParams_String.Contains(NameString))
                            {
                                dicAddString.Add(string.Format("D{0}{1}", DoorNoString, NameString), ValueString);
                            }
                            else if (DoorParams_Bool.Contains(NameString))
                            {
                                // GetBool turns the text into a bool and Convert.ToInt32 maps it
                                // to 1 or 0, so a true result is sent as "1".
                                dicAddString.Add(string.Format("D{0}{1}", DoorNoString, NameString), Convert.ToInt32(PublicMethod.GetBool(ValueString)).ToString());
                            }
                            else if (specialArmingHint==true)
                            {
                                #region 布撤防
                                if (DoorParams_Alarm.Contains(NameString))
                                {
                                    dicAddString.Add(string.Format("D{0}{1}", DoorNoString, NameString), ValueString);

                                }
                                #endregion
                            }
                            jsonStringList.Add(JSONhelper.ObjToJson(dicAddString));

                        }
                        #endregion 关键字处理 end



                    }
                }



                // With no entries the task is still queued, with empty TaskContents.
                model.TaskContents = string.Empty;
                if (jsonStringList.Count > 0)
                {
                    // Entries are joined with commas and wrapped in a TabDevParameters array.
                    // Every True and False text in the result is then replaced with 1 and 0.
                    string tempString = string.Join(",", jsonStringList);
                    model.TaskContents = String.Format("{{\"TabDevParameters\":[{0}]}}", tempString);
                    model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                }
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                return result;
            }
            catch (Exception ex)
            {
                // Errors are logged and 0 is returned, so SetAllParameter moves on to the next
                // step.
                LogHelper.logger.Error("门参数出错", ex);
                return 0;
            }
        }


        #region 解密韦根解密一代门禁和白名单
        /// <summary>
        /// 解密韦根解密一代门禁和白名单 
        /// </summary>
        /// <param name="baseCode">卡内部编号| 加密编号</param>
        /// <returns></returns>
        private string GetEncryptionCode(string baseCode)
        {
            int iBaseInnerCardID = 0;
            try
            {
                // The input must have the form "id,hex". Any other number of comma parts returns
                // "0".
                string[] codeS = baseCode.Split(',');
                if (codeS.Count() == 2)
                {
                    iBaseInnerCardID = ConvertHelper.ToInt32(codeS[0], 0);
                    // The second part is parsed as hexadecimal. Text that is not hex throws, and
                    // the catch below returns "0".
                    UInt64 iBaseOpenCode = Convert.ToUInt64(codeS[1], 16);
                    // The reduction needs three things: a positive id, a hex part longer than four
                    // characters, and a value above 4.
                    if (iBaseInnerCardID > 0 && codeS[1].Length > 4 && iBaseOpenCode > 4)
                    {
                        // For hex text of length L, the two characters starting at index L-4 are
                        // read. For "12,ABCDEF" those are "CD", which is 205, so the id becomes 12
                        // + 205 = 217.
                        int iBaseOpenCodeHighByte = Convert.ToInt32(codeS[1].Substring(codeS[1].Length - 4, 2), 16);

                        iBaseInnerCardID = iBaseInnerCardID + iBaseOpenCodeHighByte;
                        // Sums above 1024 are brought down by 1024: 1000 plus 100 gives 1100,
                        // which becomes 76.
                        if (iBaseInnerCardID > 1024)
                        {
                            iBaseInnerCardID = iBaseInnerCardID - 1024;
                        }
                        if (iBaseInnerCardID == 0)
                        {
                            return "0";
                        }
                        return iBaseInnerCardID.ToString();
                    }

                }
                // Any input that fails the checks falls through to "0". SetDoorListBy maps "0" to
                // reader type 1.
                return "0";//加密编号小于4
            }
            catch (Exception ex)
            {
                // The failing input is written into the log text, and the caller still receives
                // "0".
                LogHelper.logger.Error(string.Format("GetEncryptionCode({0})", baseCode), ex);
                return "0";
            }
        }
        #endregion

        #region Object/DataTable/json

        /// <summary>
        /// Door columns sent as their text value under a D{n} prefix. SetDoorListBy checks this
        /// list before the boolean and alarm lists, so a name that appears in several lists is
        /// handled here.
        /// </summary>
        String[] DoorParams_String =
        {
        "SuperPWD", "DuressPWD", "DriveTime", "LockType", "DefenseEnable", 
        "OpenPWD1", "OpenPWD2", "OpenPWD3", "OpenPWD4",
        "RS485Addr", "RS485VoiceAddr", "D1DynCodeEnable", "DynCodeValidSec", 
        "BtnRtConfirmEnable", "MultiCardIntervalSec", "EnterTimeoutMin", 
        "BtnValidSec", "ArmingCount", "BtnArmingDelay", "FirstCardNum","DoorTimeoutSec","AntiPassHandle", 
        "DynCodeType", "SenLevel", "ForceOpenSec", "DoorOpenWarnSec"
        };

        /// <summary>
        /// Door columns whose values are converted to "0" or "1" before sending.
        /// </summary>
        String[] DoorParams_Bool =
        {
          "EnableOpenTime", "EnableCloseTime", "EnablenoRemote", "JKDoubleEn"
        };

        /// <summary>
        /// Arming-related door columns, sent only when ConfigHelper reports the arming version and
        /// the name is not already in the string list.
        /// </summary>
        String[] DoorParams_Alarm =
        {
           "ArmingCount", "ArmingIntervalSec", "ArmingByUserInID","ArmingByUserInDelay"
        };
        #endregion
        #endregion
        #endregion

        #region 设置自定义输入有效状态
        /// <summary>
        /// 设置自定义输入有效状态
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetValidStateToUserInBy(int DeviceID)
        {
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetUserInValidState";
                model.TaskName = "设置自定义输入有效状态";
                model.ActionType = true;
                model.TaskStatus = 0;

                List<object> tabDevicePortInList = new List<object>();
                // Custom-input ports are read for the device, and each row's PortNo builds a key
                // name.
                DataTable dt = DevicePortListDal.Instance.GetUserInByDeviceID(DeviceID);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // PortNo 3 with InValidState "1" becomes {UserIn3ValidState: "1"}. Ports
                    // outside 1 to 16 match no case and are dropped.
                    string name = "UserIn" + Convert.ToInt32(dt.Rows[i]["PortNo"]).ToString() + "ValidState";
                    string value = dt.Rows[i]["InValidState"].ToString();
                    switch (name)
                    {
                        case "UserIn1ValidState": tabDevicePortInList.Add(new { UserIn1ValidState = value }); break;
                        case "UserIn2ValidState": tabDevicePortInList.Add(new { UserIn2ValidState = value }); break;
                        case "UserIn3ValidState": tabDevicePortInList.Add(new { UserIn3ValidState = value }); break;
                        case "UserIn4ValidState": tabDevicePortInList.Add(new { UserIn4ValidState = value }); break;
                        case "UserIn5ValidState": tabDevicePortInList.Add(new { UserIn5ValidState = value }); break;
                        case "UserIn6ValidState": tabDevicePortInList.Add(new { UserIn6ValidState = value }); break;
                        case "UserIn7ValidState": tabDevicePortInList.Add(new { UserIn7ValidState = value }); break;
                        case "UserIn8ValidState": tabDevicePortInList.Add(new { UserIn8ValidState = value }); break;
                        case "UserIn9ValidState": tabDevicePortInList.Add(new { UserIn9ValidState = value }); break;
                        case "UserIn10ValidState": tabDevicePortInList.Add(new { UserIn10ValidState = value }); break;
                        case "UserIn11ValidState": tabDevicePortInList.Add(new { UserIn11ValidState = value }); break;
                        case "UserIn12ValidState": tabDevicePortInList.Add(new { UserIn12ValidState = value }); break;
                        case "UserIn13ValidState": tabDevicePortInList.Add(new { UserIn13ValidState = value }); break;
                        case "UserIn14ValidState": tabDevicePortInList.Add(new { UserIn14ValidState = value }); break;
                        case "UserIn15ValidState": tabDevicePortInList.Add(new { UserIn15ValidState = value }); break;
                        case "UserIn16ValidState": tabDevicePortInList.Add(new { UserIn16ValidState = value }); break;
                        default: break;
                    }

                }
                // When no port matched, the task is queued with empty TaskContents.
                model.TaskContents = string.Empty;
                if (tabDevicePortInList.Count > 0)
                {
                    model.TaskContents = JSONhelper.ListToJson(tabDevicePortInList, "TabDevParameters");
                }
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                return result;
            }
            catch (Exception ex)
            {
                // Errors are logged and 0 is returned instead of propagating.
                LogHelper.logger.Error("自定义输入有效状态", ex);
                return 0;
            }
        }
        #endregion

        #region 设置门开闭时段
        /// <summary>
        /// 设置门开闭时段
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetDoorTimeZoneBy(int DeviceID)
        {
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetDoorTimeZone";
                model.TaskName = "设置门开闭时段";
                model.ActionType = true;
                model.TaskStatus = 0;
                // Time-zone rows go out as TabDoorTimezoneCfg, with no True/False rewrite. When
                // there are none, an empty array is still queued.
                DataTable dt = DoorTimeZoneDal.Instance.GetDoorTimeZoneBy(DeviceID);
                if (dt.Rows.Count > 0)
                {
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabDoorTimezoneCfg", dt);
                }
                else
                {
                    model.TaskContents = "{\"TabDoorTimezoneCfg\":[]}";
                }
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("门开闭时段", ex);
                return 0;
            }
        }
        #endregion

        #region 设置事件联动
        /// <summary>
        /// 设置事件联动
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetEventLinkageBy(int DeviceID)
        {
            // This method has no try/catch, so a missing serial-number row or a DAL error
            // propagates to the caller. SetAllParameter catches it and records the step position.
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetEventLinkage";
            model.TaskName = "设置事件联动";
            model.ActionType = true;
            model.TaskStatus = 0;
            DataTable dt = DeviceEventLinkageDal.Instance.GetEventLinkageBy(DeviceID);
            // Linkage rows get the True/False to 1/0 rewrite. An empty set is sent as an empty
            // TabEventLinkage array.
            if (dt.Rows.Count > 0)
            {
                model.TaskContents = JSONhelper.DataTableToNameJson("TabEventLinkage", dt);
                model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
            }
            else
            {
                model.TaskContents = "{\"TabEventLinkage\":[]}";
            }
            DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
            model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
            model.DeviceID = DeviceID;
            model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            return result;
        }
        #endregion

        #region 设置门互锁
        /// <summary>
        /// 设置门互锁
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int DoorInterlockBy(int DeviceID)
        {
            try
            {


                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "Interlock";
                model.TaskName = "设置门互锁";
                model.TaskStatus = 0;
                model.ActionType = true;

                // The serial number is looked up before the interlock rows are read, so an unknown
                // device reaches the catch before any query for interlock rows.
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceID;
                model.TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                DataTable dt = DoorMutualLockDal.Instance.GetDoorMutualLockBy(DeviceID);
                // With no interlock rows, TaskContents stays unset on the new model, but the task
                // is still inserted.
                if (dt.Rows.Count > 0)
                {
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabDoorMutualLock", dt);
                    model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                }

                int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("门互锁", ex);
                return 0;
            }

        }
        #endregion

        #region 设置人员权限
        /// <summary>
        /// 设置人员权限
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int SetEmpCompetenceAllBy(int DeviceID)
        {
            // Builds employee permission tasks for one device using the type 0 rows only, queuing
            // one task per PermID.
            int result = 0;
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetEmpCompetence";
            model.TaskName = "设置人员权限";
            model.ActionType = true;
            model.TaskStatus = 0;
            try
            {
                // Before grouping, the CardID of each row is regenerated with
                // FunTools.GenerateCardID.
                DataTable dtEmpCom = EmpCompetenceListDal.Instance.GetEmpCompetenceListBy(DeviceID, 0);
                if (dtEmpCom.Rows.Count > 0)
                {
                    for (int i = 0; i < dtEmpCom.Rows.Count; i++)
                    {
                        string test = dtEmpCom.Rows[i]["CardID"].ToString();
                        dtEmpCom.Rows[i]["CardID"] = FunTools.GenerateCardID(test);
                    }
                    // This second query supplies the PermID values to group by. Each PermID
                    // becomes its own TabUserPermInfo task.
                    DataTable dtPerm = EmpCompetenceListDal.Instance.GetEmpCompetenceListByToPermID(DeviceID, 0);
                    for (int i = 0; i < dtPerm.Rows.Count; i++)
                    {
                        int PermID = Convert.ToInt32(dtPerm.Rows[i]["PermID"]);
                        DataTable dtTarget = new DataTable();

                        // Clone copies only the schema, so dtTarget starts empty and receives just
                        // the rows whose PermID matches.
                        dtTarget = dtEmpCom.Clone();
                        DataRow[] rows = dtEmpCom.Select(string.Format("PermID={0}", PermID));//获取要复制的数据行

                        for (int j = 0; j < rows.Length; j++)//循环复制需要的数据
                        {
                            DataRow dr = rows[j];
                            dtTarget.Rows.Add(dr.ItemArray);
                        }
                        try
                        {
                            // Category is removed when present. The empty catch covers tables that
                            // do not have the column.
                            dtTarget.Columns.Remove("Category");
                        }
                        catch (Exception)
                        {


                        }
                        model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", dtTarget);
                        DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                        model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                        model.DeviceID = DeviceID;
                        model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                    }
                }
                else
                {
                    // With no employee rows, an empty TabUserPermInfo array is queued instead.
                    model.TaskContents = "{\"TabUserPermInfo\":[]}";
                    DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
                    model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceID;
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
            }
            catch (Exception)
            {

                // Any exception returns 0 without logging.
                return 0;
            }
            // Returns the id of the last inserted task.
            return result;
        }
        #endregion

        #region 设置人员权限
        /// <summary>
        /// 设置人员权限
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetEmpCompetence(string DeviceIDS, string EmpIDS)
        {
            // result counts failures here, not ids. Each failing device and a failing common step
            // add one, and Success is true only while it stays 0.
            int result = 0;
            string Message = "SetEmpCompetenceYes";
            // RemoveEmptyEntries drops empty pieces, so "1,,2" gives two device ids.
            string[] deviceIDSList = DeviceIDS.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int[] DeviceIDList = deviceIDSList.Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            string[] empIDSList = EmpIDS.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // When both lists are empty, nothing is queued and the reply has Data 0 and Success
            // false.
            if (deviceIDSList.Length == 0 && empIDSList.Length == 0)
            {
                return new JsonMessage() { Data = "0", Message = Message, Success = false }.ToString();//设备和人员均为空
            }
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetEmpCompetence";
            model.TaskName = "设置人员权限";
            model.ActionType = true;
            model.TaskStatus = 0;

            List<int> empTypeList = new List<int>();
            // Types 0 and 1 are processed in that order for each device.
            empTypeList.AddRange(new int[] { 0, 1 });
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                try
                {
                    // Permission groups and the child table are queued first, with the same
                    // employee filter. The employee rows follow, per type.
                    SetCompetence(DeviceIDList[i], EmpIDS);
                    SetCompetenceChild1(DeviceIDList[i], EmpIDS);
                    foreach (var empType in empTypeList)
                    {
                        DataTable dt = EmpCompetenceListDal.Instance.GetEmpCompetenceListBy(DeviceIDList[i], EmpIDS, empType);
                        for (int j = 0, ccount = dt.Rows.Count; j < ccount; j++)
                        {
                            // Each row's CardID is regenerated in place before the card columns
                            // are trimmed.
                            dt.Rows[j]["CardID"] = FunTools.GenerateCardID(dt.Rows[j]["CardID"].ToString());
                        }
                        // CardID1 to CardID4 are removed so that only the regenerated CardID is
                        // sent. If a column is missing, Remove throws and the device counts as
                        // failed.
                        dt.Columns.Remove("CardID1");
                        dt.Columns.Remove("CardID2");
                        dt.Columns.Remove("CardID3");
                        dt.Columns.Remove("CardID4");
                        // Each PermID from this query becomes a separate TabUserPermInfo task
                        // holding only its matching rows.
                        DataTable dtPerm = EmpCompetenceListDal.Instance.GetEmpCompetenceListByToPermID(DeviceIDList[i], EmpIDS, empType);
                        for (int j = 0; j < dtPerm.Rows.Count; j++)
                        {
                            int PermID = Convert.ToInt32(dtPerm.Rows[j]["PermID"]);
                            DataTable newdt = new DataTable();

                            newdt = dt.Clone();
                            foreach (DataRow dr in dt.Select(string.Format("PermID={0}", PermID)))
                            {
                                newdt.Rows.Add(dr.ItemArray);
                            }

                            try
                            {
                                newdt.Columns.Remove("Category");
                            }
                            catch (Exception)
                            {


                            }
                            model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", newdt);
                            DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                            model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                            model.DeviceID = DeviceIDList[i];
                            model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Message keeps only the latest failure text, while result keeps counting.
                    Message = "SetNo" + ex.Message;
                    result++;
                    continue;
                }
            }
            try
            {
                // With no employee filter, the common permissions are sent for every listed
                // device, provided the authority-employee table has any rows.
                if (empIDSList.Length == 0)
                {
                    if (CompetenceListAuthorityEmployeeDal.Instance.Count() > 0)
                    {
                        SetDeviceCom(DeviceIDList, null);
                        SetEmpCom(DeviceIDList, "");
                    }
                }
                else
                {
                    // Each id is passed through GetInt before joining, so only integers reach the
                    // IN clause.
                    string safeEmpIds = string.Join(",", empIDSList.Select(n => QuameNex.Common.PublicMethod.GetInt(n)));
                    var comEmpList = CompetenceListAuthorityEmployeeDal.Instance.GetWhere(string.Format(" AND EmployeeId IN ({0})", safeEmpIds)).ToList();
                    if (comEmpList.Count() > 0)
                    {
                        // Common groups and employees are sent only when at least one listed
                        // employee has an authority row.
                        SetDeviceCom(DeviceIDList, comEmpList);
                        SetEmpCom(DeviceIDList, EmpIDS);
                    }
                }
            }
            catch (Exception ex)
            {
                Message = "SetCom" + ex.Message;
                result++;
            }
            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result == 0 }.ToString();
        }
        #endregion
        /// <summary>
        /// Splits off the first TopItem rows. When the table has fewer rows than that, the same
        /// table is returned untouched. Otherwise those rows are copied into a clone and removed
        /// from oDT, so repeated calls walk forward through the table.
        /// </summary>
        public DataTable DtSelectTop(int TopItem, DataTable oDT)
        {
            // Here the original table itself is returned, not a copy, and its rows stay in place.
            if (oDT.Rows.Count < TopItem) return oDT;
            else
            {
                DataTable dtTemp = oDT.Clone();
                // Select with the filter 1=1 gives a snapshot array of all rows, so removing rows
                // from oDT does not shift the indexes used for the copy.
                DataRow[] dr = oDT.Select("1=1");
                for (int j = 0; j < TopItem; j++)
                {
                    dtTemp.ImportRow(dr[j]);
                    // Removing the copied rows from the source means the caller's later pass for
                    // leftover rows sees only rows not yet sent.
                    oDT.Rows.Remove(dr[j]);
                }
                return dtTemp;
            }
        }
        #region 下载用户权限
        /// <summary>
        /// 下载用户权限
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetEmpCompetenceAll(string DeviceIDS, bool isClear)
        {
            // Massage stays empty when everything succeeds. Any failure text left in it turns the
            // reply into Success false.
            string Massage = string.Empty;
            string[] deviceIDSList = DeviceIDS.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int[] DeviceIDList = deviceIDSList.Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            // An empty device list skips all work and reports success.
            if (deviceIDSList.Length != 0)
            {
                // With isClear, three clearing tasks (groups, child table, employee permissions)
                // are queued for every device before any download task.
                if (isClear)
                {
                    #region 清空
                    for (int i = 0; i < DeviceIDList.Length; i++)
                    {
                        try
                        {
                            ClearCompetence(DeviceIDList[i]);
                            ClearCompetenceChild1(DeviceIDList[i]);
                            ClearEmpCompetence(DeviceIDList[i]);
                        }
                        catch (Exception exCmp)
                        {
                            // A device whose clearing fails is logged and skipped, but it still
                            // takes part in the download loop that follows.
                            LogHelper.logger.Error("下载全部权限组出现异常,设备:" + DeviceIDList[i], exCmp);
                            continue;
                        }
                    }
                    #endregion
                }

                List<int> empTypeList = new List<int>();
                empTypeList.AddRange(new int[] { 0, 1 });
                for (int i = 0; i < DeviceIDList.Length; i++)
                {
                    try
                    {
                        // Unlike SetEmpCompetence, no employee filter is passed here, so all
                        // permission data for the device is queued.
                        SetCompetence(DeviceIDList[i]);
                        SetCompetenceChild1(DeviceIDList[i]);

                        DeviceTaskModel model = new DeviceTaskModel();
                        model.TaskCommand = "SetEmpCompetence";
                        model.TaskName = "设置人员权限";
                        model.ActionType = true;
                        model.TaskStatus = 0;

                        foreach (var empType in empTypeList)
                        {
                            DataTable dt = EmpCompetenceListDal.Instance.GetEmpCompetenceListBy(DeviceIDList[i], empType);
                            // Rows beyond sendMaxCount are sent in chunks. 250000 rows give 250000
                            // / 100000 = 2 chunks of 100000, which DtSelectTop removes from dt,
                            // and the remaining 50000 go through the block for leftover rows.
                            const int sendMaxCount = 100000;
                            if (dt.Rows.Count > 0)
                            {
                                for (int j = 0, ccount = dt.Rows.Count; j < ccount; j++)
                                {
                                    dt.Rows[j]["CardID"] = FunTools.GenerateCardID(dt.Rows[j]["CardID"].ToString());
                                }
                                dt.Columns.Remove("CardID1");
                                dt.Columns.Remove("CardID2");
                                dt.Columns.Remove("CardID3");
                                dt.Columns.Remove("CardID4");

                                #region 分条
                                // Exactly 100000 rows is not over the limit, so all of them go
                                // through the block for leftover rows.
                                if (dt.Rows.Count > sendMaxCount)//如果超过sendMaxCount分条
                                {
                                    int dSItemCount = dt.Rows.Count / sendMaxCount;  //记录可以分的条数
                                    for (int k = 0; k < dSItemCount; k++)
                                    {
                                        DataTable dtS = DtSelectTop(sendMaxCount, dt);
                                        // The PermID list is queried again for every chunk, and
                                        // each chunk yields one task per PermID from that query.
                                        DataTable dtPerm = EmpCompetenceListDal.Instance.GetEmpCompetenceListByToPermID(DeviceIDList[i], empType);
                                        for (int j = 0; j < dtPerm.Rows.Count; j++)
                                        {
                                            int PermID = Convert.ToInt32(dtPerm.Rows[j]["PermID"]);
                                            DataTable newdt = new DataTable();

                                            newdt = dtS.Clone();
                                            #region 按权限拼数据
                                            foreach (DataRow dr in dtS.Select(string.Format("PermID={0}", PermID)))
                                            {
                                                newdt.Rows.Add(dr.ItemArray);
                                            }
                                            #endregion 按权限拼数据
                                            try
                                            {
                                                newdt.Columns.Remove("Category");
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", newdt);
                                            DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                                            model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                                            model.DeviceID = DeviceIDList[i];
                                            model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                            DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                        }
                                    }
                                }
                                #endregion
                                #region 剩余数据
                                // After chunking, dt holds only unsent rows. PermIDs with no
                                // matching rows are skipped here.
                                if (dt.Rows.Count > 0)
                                {
                                    DataTable dtPerm = EmpCompetenceListDal.Instance.GetEmpCompetenceListByToPermID(DeviceIDList[i], empType);
                                    for (int j = 0; j < dtPerm.Rows.Count; j++)
                                    {
                                        int PermID = Convert.ToInt32(dtPerm.Rows[j]["PermID"]);
                                        DataTable newdt = new DataTable();

                                        newdt = dt.Clone();
                                        DataRow[] dataRowArr = dt.Select(string.Format("PermID={0}", PermID));
                                        if (dataRowArr.Count() != 0)
                                        {
                                            foreach (DataRow dr in dataRowArr)
                                            {
                                                newdt.Rows.Add(dr.ItemArray);
                                            }
                                            try
                                            {
                                                newdt.Columns.Remove("Category");
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", newdt);
                                            DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                                            model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                                            model.DeviceID = DeviceIDList[i];
                                            model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                            DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                        // Visitors with permissions on this device are sent after the employees,
                        // under the same chunk size.
                        DataTable visitorList = VisitorCompetenceListDal.Instance.GetVisitorCompetenceListBy(DeviceIDList[i], 0);
                        if (visitorList.Rows.Count > 0)
                        {
                            const int sendMaxCount = 100000;
                            for (int j = 0; j < visitorList.Rows.Count; j++)
                            {
                                string strCardId = visitorList.Rows[j]["CardID"].ToString();
                                // CardID is split into three fixed fields at positions 0-2, 3-5
                                // and 6-10. A row is removed when the first or second field
                                // exceeds 255 or the third exceeds 65535, so a CardID starting
                                // with "256" is dropped.
                                if (ConvertHelper.ToInt32(strCardId.Substring(0, 3), 0) > 255
                                    || ConvertHelper.ToInt32(strCardId.Substring(3, 3), 0) > 255
                                    || ConvertHelper.ToInt32(strCardId.Substring(6, 5), 0) > 65535)
                                {
                                    visitorList.Rows.RemoveAt(j);
                                    // j is stepped back after RemoveAt, so the row that moved into
                                    // position j is not skipped.
                                    j--;
                                    continue;
                                }

                                // Only rows that pass the range check get their CardID
                                // regenerated.
                                visitorList.Rows[j]["CardID"] = FunTools.GenerateCardID(strCardId);
                            }

                            #region 分条
                            if (visitorList.Rows.Count > sendMaxCount)//如果超过sendMaxCount分条
                            {
                                int dSItemCount = visitorList.Rows.Count / sendMaxCount;  //记录可以分的条数
                                for (int k = 0; k < dSItemCount; k++)
                                {
                                    DataTable vDT = DtSelectTop(sendMaxCount, visitorList);
                                    // Visitor PermIDs come from a separate query that takes no
                                    // type argument.
                                    DataTable dtPerm = VisitorCompetenceListDal.Instance.GetVisitorCompetenceListByToPermID(DeviceIDList[i]);
                                    for (int j = 0; j < dtPerm.Rows.Count; j++)
                                    {
                                        int PermID = Convert.ToInt32(dtPerm.Rows[j]["PermID"]);
                                        DataTable newdt = new DataTable();

                                        newdt = vDT.Clone();
                                        #region 按权限拼数据
                                        foreach (DataRow dr in vDT.Select(string.Format("PermID={0}", PermID)))
                                        {
                                            newdt.Rows.Add(dr.ItemArray);
                                        }
                                        #endregion 按权限拼数据
                                        try
                                        {
                                            newdt.Columns.Remove("Category");
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", newdt);
                                        DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                                        model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                                        model.DeviceID = DeviceIDList[i];
                                        model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                        DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                    }
                                }
                            }
                            #endregion
                            #region 剩余数据
                            if (visitorList.Rows.Count > 0)
                            {
                                DataTable dtPerm = VisitorCompetenceListDal.Instance.GetVisitorCompetenceListByToPermID(DeviceIDList[i]);
                                for (int j = 0; j < dtPerm.Rows.Count; j++)
                                {
                                    int PermID = Convert.ToInt32(dtPerm.Rows[j]["PermID"]);
                                    DataTable newdt = new DataTable();

                                    newdt = visitorList.Clone();
                                    DataRow[] dataRowArr = visitorList.Select(string.Format("PermID={0}", PermID));
                                    if (dataRowArr.Count() != 0)
                                    {
                                        foreach (DataRow dr in dataRowArr)
                                        {
                                            newdt.Rows.Add(dr.ItemArray);
                                        }
                                        try
                                        {
                                            newdt.Columns.Remove("Category");
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", newdt);
                                        DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                                        model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                                        model.DeviceID = DeviceIDList[i];
                                        model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                        DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing device records its message and the loop continues. Only the
                        // last failure text is kept.
                        Massage = "SetNo" + ex.Message;
                    }
                }
                try
                {
                    // The common authority step runs once for all devices, after the per-device
                    // loop has finished.
                    if (CompetenceListAuthorityEmployeeDal.Instance.Count() > 0)
                    {
                        SetDeviceCom(DeviceIDList, null);
                        SetEmpCom(DeviceIDList, "");
                    }
                }
                catch (Exception ex)
                {
                    // A failure here replaces any earlier device message with the SetCom text.
                    Massage = "SetCom" + ex.Message;

                }
            }
            bool success = string.IsNullOrEmpty(Massage);

            if (success)
            {
                Massage = "SetEmpCompetenceOk";

            }
            return new JsonMessage() { Message = Massage, Success = success }.ToString();
        }
        #endregion

        #region 设置门开闭时段
        /// <summary>
        /// 设置门开闭时段
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetDoorTimeZone(string DeviceIDS)
        {
            int result = 0;
            string Message = "SetDoorTimeZoneNo";

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetDoorTimeZone";
            model.TaskName = "设置门开闭时段";
            model.ActionType = true;
            model.TaskStatus = 0;

            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                // Uses the same per-device transaction scope as SetCompetenceList. A thrown
                // exception skips Complete for that device only.
                using (TransactionScope scope = new TransactionScope())
                {
                    try
                    {
                        DataTable dt = DoorTimeZoneDal.Instance.GetDoorTimeZoneBy(DeviceIDList[i]);
                        if (dt.Rows.Count > 0)
                        {
                            // The shared model is refilled for each device, with that device's
                            // time-zone rows or an empty array.
                            model.TaskContents = JSONhelper.DataTableToNameJson("TabDoorTimezoneCfg", dt);
                        }
                        else
                        {
                            model.TaskContents = "{\"TabDoorTimezoneCfg\":[]}";
                        }
                        DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                        model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                        model.DeviceID = DeviceIDList[i];
                        model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        // result keeps the last device's id, which decides the final message.
                        result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");

                        scope.Complete();
                    }
                    catch (Exception ex)
                    {
                        Message = "SetNo" + ex.Message;
                        continue;
                    }
                }
            }

            if (result > 0)
            {
                Message = "SetDoorTimeZoneOk";

            }
            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 设置事件联动
        /// <summary>
        /// 设置事件联动
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetEventLinkage(string DeviceIDS)
        {
            int result = 0;
            string Message = "SetEventLinkageNo";

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetEventLinkage";
            model.TaskName = "设置事件联动";
            model.ActionType = true;
            model.TaskStatus = 0;

            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                // For each device, linkage rows become a TabEventLinkage array with True/False
                // written as 1/0. When there are none, an empty array is queued.
                DataTable dt = DeviceEventLinkageDal.Instance.GetEventLinkageBy(DeviceIDList[i]);
                if (dt.Rows.Count > 0)
                {
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabEventLinkage", dt);
                    model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                }
                else
                {
                    model.TaskContents = "{\"TabEventLinkage\":[]}";
                }
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            }

            if (result > 0)
            {
                Message = "SetEventLinkageOk";

            }
            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 设置校时模式
        /// <summary>
        /// 设置校时模式
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetClockMode(string DeviceIDS)
        {
            int result = 0;
            string Message = "SetClockModeNo";

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetClockMode";
            model.TaskName = "设置校时模式";
            model.ActionType = true;
            model.TaskStatus = 0;
            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                // Only the five clock and 3G columns are mapped here. SetClockModeBy maps the
                // wider parameter set under the same SetClockMode command.
                DataTable dt = DeviceListDal.Instance.GetAdjustClockModeBy(DeviceIDList[i]);
                // The list is created per device, so one device's entries never carry over to the
                // next.
                List<object> tabDevParametersList = new List<object>();
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    for (int k = 0; k < dt.Columns.Count; k++)
                    {
                        string NameString = dt.Columns[k].ColumnName;
                        string ValueString = dt.Rows[j][dt.Columns[k].ColumnName].ToString();
                        switch (NameString)
                        {
                            case "AdjustClockMode": tabDevParametersList.Add(new { AdjustClockMode = ValueString }); break;//校时模式（0：不校时，1：RTC模式，2：NTP模式）
                            case "NtpServerDomain": tabDevParametersList.Add(new { NtpServerDomain = ValueString }); break; //时间服务器域名
                            case "NtpServerIP": tabDevParametersList.Add(new { NtpServerIP = ValueString }); break; //时间服务器IP
                            case "NtpAdjustInterval": tabDevParametersList.Add(new { NtpAdjustInterval = ValueString }); break;//NTP服务器校时间隔（单位：分）
                            case "Net3GEnable": tabDevParametersList.Add(new { Net3GEnable = ValueString }); break;//3G功能（0：关闭，1：开启）
                        }
                    }
                }
                // A device with none of the five columns still gets a task, with empty
                // TaskContents.
                model.TaskContents = string.Empty;
                if (tabDevParametersList.Count > 0)
                {
                    model.TaskContents = JSONhelper.ListToJson(tabDevParametersList, "TabDevParameters");
                }

                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            }

            if (result > 0)
            {
                Message = "SetClockModeOk";

            }
            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();


        }
        #endregion

        #region 设置自定义输入有效状态
        /// <summary>
        /// 设置自定义输入有效状态
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetValidStateToUserIn(string DeviceIDS)
        {
            int result = 0;
            string Message = "SetUserInValidStateNo";

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetUserInValidState";
            model.TaskName = "设置自定义输入有效状态";
            model.ActionType = true;
            model.TaskStatus = 0;

            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                // Uses the same PortNo mapping as SetValidStateToUserInBy, repeated for each
                // listed device.
                DataTable dt = DevicePortListDal.Instance.GetUserInByDeviceID(DeviceIDList[i]);
                // A new list per device keeps each payload limited to that device's ports.
                List<object> tabDevParametersList = new List<object>();
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    string name = "UserIn" + Convert.ToInt32(dt.Rows[j]["PortNo"]).ToString() + "ValidState";
                    string value = dt.Rows[j]["InValidState"].ToString();
                    switch (name)
                    {
                        case "UserIn1ValidState": tabDevParametersList.Add(new { UserIn1ValidState = value }); break;
                        case "UserIn2ValidState": tabDevParametersList.Add(new { UserIn2ValidState = value }); break;
                        case "UserIn3ValidState": tabDevParametersList.Add(new { UserIn3ValidState = value }); break;
                        case "UserIn4ValidState": tabDevParametersList.Add(new { UserIn4ValidState = value }); break;
                        case "UserIn5ValidState": tabDevParametersList.Add(new { UserIn5ValidState = value }); break;
                        case "UserIn6ValidState": tabDevParametersList.Add(new { UserIn6ValidState = value }); break;
                        case "UserIn7ValidState": tabDevParametersList.Add(new { UserIn7ValidState = value }); break;
                        case "UserIn8ValidState": tabDevParametersList.Add(new { UserIn8ValidState = value }); break;
                        case "UserIn9ValidState": tabDevParametersList.Add(new { UserIn9ValidState = value }); break;
                        case "UserIn10ValidState": tabDevParametersList.Add(new { UserIn10ValidState = value }); break;
                        case "UserIn11ValidState": tabDevParametersList.Add(new { UserIn11ValidState = value }); break;
                        case "UserIn12ValidState": tabDevParametersList.Add(new { UserIn12ValidState = value }); break;
                        case "UserIn13ValidState": tabDevParametersList.Add(new { UserIn13ValidState = value }); break;
                        case "UserIn14ValidState": tabDevParametersList.Add(new { UserIn14ValidState = value }); break;
                        case "UserIn15ValidState": tabDevParametersList.Add(new { UserIn15ValidState = value }); break;
                        case "UserIn16ValidState": tabDevParametersList.Add(new { UserIn16ValidState = value }); break;
                        default: break;
                    }
                }
                model.TaskContents = string.Empty;
                if (tabDevParametersList.Count > 0)
                {
                    model.TaskContents = JSONhelper.ListToJson(tabDevParametersList, "TabDevParameters");
                }
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            }

            if (result > 0)
            {
                Message = "SetUserInValidStateOk";

            }
            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();


        }
        #endregion

        #region 采集脱机记录
        /// <summary>
        /// 采集脱机记录
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetOffData(string DeviceIDS)
        {
            int result = 0;
            string Message = "ROffDataNo";

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "ROffData";
            model.TaskName = "采集脱机记录";
            // A read command, so ActionType is false.
            model.ActionType = false;
            model.TaskStatus = 0;

            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                // The TabRecord payload carries the condition text Upload=0. It is rebuilt for
                // each device, although it never changes.
                DataTable dtCommand = new DataTable("TabRecord");
                dtCommand.Columns.Add("Condition", Type.GetType("System.String"));
                dtCommand.Rows.Add("Upload=0");
                model.TaskContents = JSONhelper.DataTableToNameJson("TabRecord", dtCommand);

                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            }

            if (result > 0)
            {
                Message = "ROffDataOk";

            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();

        }
        #endregion

        #region 远程升级
        /// <summary>
        /// 远程升级
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string Upgrade(string DeviceIDS, string Pwd, int FileID)
        {
            int result = 0;
            string Message = "远程升级设置失败。";

            // Two checks run in order: the password, then a non-zero FileID. Each failure has its
            // own message and queues nothing.
            if (Pwd == LoginUtil._user.PassWord)
            {
                if (FileID != 0)
                {

                    DeviceTaskModel model = new DeviceTaskModel();
                    model.TaskCommand = "Upgrade";
                    model.TaskName = "远程升级";
                    model.TaskStatus = 0;
                    model.ActionType = true;
                    // The payload is the FileID number as plain text, not JSON.
                    model.TaskContents = FileID.ToString();

                    int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
                    for (int i = 0; i < DeviceIDList.Length; i++)
                    {
                        DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                        model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                        model.DeviceID = DeviceIDList[i];
                        model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                    }
                    if (result > 0)
                    {
                        Message = "远程升级设置成功。";

                    }
                }
                else
                {
                    Message = "升级失败，未找到升级文件。";
                }
            }
            else
            {
                Message = "IsLoginPwd";
            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
        }
        #endregion

        #region 获取视频附件地址
        /// <summary>
        /// 创建视频查询任务
        /// </summary>
        /// <param name="SortNo"></param>
        /// <param name="RecID"></param>
        /// <returns></returns>
        public string InsertVideoTask(int SortNo, int RecID)
        {
            // Queues a media request through InsertVideoTask, then blocks the calling thread for
            // about seven seconds in one-second sleeps before reading the stored path.
            int result = 0;
            string filePathString = "";
            //创建任务
            result = DeviceTaskDal.Instance.InsertVideoTask(SortNo, RecID);
            //等待拍照结束
            DateTime time = DateTime.Now;
            while (time.AddSeconds(7) > DateTime.Now) System.Threading.Thread.Sleep(1000);
            // The wait runs even when the insert failed. Only a positive result reads the path,
            // taken from column SortNo - 1 of the first media row, so SortNo 1 reads column 0.
            if (result > 0)
            {

                //获取路径
                filePathString = DeviceRecordSDal.Instance.GetDeviceRecordToMedia(RecID).Rows[0][SortNo - 1].ToString();

            }

            // The file path is returned in Message and the task result in Data.
            return new JsonMessage() { Data = result.ToString(), Message = filePathString, Success = result > 0 }.ToString();
        }
        #endregion
        #region 设置门参数 - 非远程确定开门时段
        /// <summary>
        /// 设置门参数 - 非远程确定开门时段
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string SetDoorNoRemoteTime(string DeviceIDS)
        {
            // On any exception the error is logged and an empty string is returned instead of a
            // JSON message.
            try
            {
                int result = 0;
                // Message starts as SetEventLinkageNo and becomes SetDoorOk once the last device's
                // insert succeeds.
                string Message = "SetEventLinkageNo";

                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetDoorNoRemoteTime";
                model.ActionType = true;
                model.TaskStatus = 0;
                model.TaskName = "设置门参数";
                #region 设置非远程确认开门时段

                // TaskName is extended once before the loop and shared by all devices.
                model.TaskName += ",非远程确认开门。";


                // Empty pieces are dropped, and each id goes through Convert.ToInt32, so a
                // non-numeric id throws into the catch.
                var arr = DeviceIDS.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in arr)
                {
                    var id = Convert.ToInt32(item);
                    var doors = DoorListDal.Instance.GetDoorNoRemoteList(id);
                    var list = new List<DoorNoRemoteTime>();
                    // Each door can hold up to four periods, NoRemoteTime1 to NoRemoteTime4, and
                    // each non-empty one adds an entry.
                    foreach (var d in doors)
                    {
                        if (!string.IsNullOrEmpty(d.NoRemoteTime1))
                        {
                            // A period such as "08:00-12:00" is split on the dash into TimeStart
                            // 08:00 and TimeEnd 12:00.
                            var t = d.NoRemoteTime1.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                            if (t.Length > 0)
                            {
                                list.Add(new DoorNoRemoteTime { DoorID = d.DoorNo.ToString(), TimeStart = t[0], TimeEnd = t[1] });
                            }
                        }
                        if (!string.IsNullOrEmpty(d.NoRemoteTime2))
                        {
                            var t = d.NoRemoteTime2.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                            if (t.Length > 0)
                            {
                                list.Add(new DoorNoRemoteTime { DoorID = d.DoorNo.ToString(), TimeStart = t[0], TimeEnd = t[1] });
                            }
                        }
                        if (!string.IsNullOrEmpty(d.NoRemoteTime3))
                        {
                            var t = d.NoRemoteTime3.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                            if (t.Length > 0)
                            {
                                list.Add(new DoorNoRemoteTime { DoorID = d.DoorNo.ToString(), TimeStart = t[0], TimeEnd = t[1] });
                            }
                        }
                        if (!string.IsNullOrEmpty(d.NoRemoteTime4))
                        {
                            var t = d.NoRemoteTime4.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                            if (t.Length > 0)
                            {
                                list.Add(new DoorNoRemoteTime { DoorID = d.DoorNo.ToString(), TimeStart = t[0], TimeEnd = t[1] });
                            }
                        }
                    }


                    // The list is serialized under TabNoRtConfirmPeriod, with True/False text
                    // rewritten as 1/0. A device with no periods gets an empty array.
                    var jsonString = JSONhelper.ToJson(list);
                    model.TaskContents = "{\"TabNoRtConfirmPeriod\":" + jsonString.Replace("True", "1").Replace("False", "0") + "}";

                    DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(id);
                    model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = id;
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // One task per device, reusing the shared model with this device's payload.
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");


                    #endregion

                }
                if (result > 0)
                {

                    Message = "SetDoorOk";
                }

                return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("SetDoorNoRemoteTime", ex);
                return "";
            }
        }
        #endregion

        #region 读取设备端口状态
        /// <summary>
        /// 读取设备端口状态
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string ReadPortState(string DeviceIDS)
        {
            int result = 0;
            string Message = "DeviceTask_ReadPortState_TaskFails";

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "ReadPortState";
            model.TaskName = "读取设备端口状态";
            model.ActionType = false;
            model.TaskStatus = 0;
            // The payload is a fixed JSON literal with an empty ReadPortState value, the same for
            // every device.
            model.TaskContents = "{\"TabCommand\":[{\"ReadPortState\":\"\"}]}";

            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {


                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                model.DeviceID = DeviceIDList[i];
                model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            }

            if (result > 0)
            {
                Message = "DeviceTask_ReadPortState_TaskSucess";

            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();

        }
        #endregion

        #region 读取设备权限内容
        /// <summary>
        /// 读取设备权限内容
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string ReadPermInfo(string DeviceIDS, string cards)
        {
            int result = 0;
            string Message = "DeviceTask_ReadPermInfo_TaskFails";

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "ReadPermInfo";
            model.TaskName = "读取用户权限内容";
            model.ActionType = false;
            model.TaskStatus = 0;
            List<string> cardIDs = new List<string>();
            // Each card number goes through FunTools.GenerateCardID, and cards for which it
            // returns null or empty are dropped.
            foreach (string cardID in cards.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string cardIDStr = FunTools.GenerateCardID(cardID);
                if (!string.IsNullOrEmpty(cardIDStr))
                {
                    cardIDs.Add(cardIDStr);
                }
            }

            int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
            for (int i = 0; i < DeviceIDList.Length; i++)
            {
                DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                // One task is queued per device and card, so two devices and three cards give six
                // tasks. The serial-number row is read once per device.
                foreach (string cardID in cardIDs)
                {
                    // The converted card id is concatenated into the JSON literal as it is.
                    model.TaskContents = "{\"TabCommand\":[{\"ReadPermInfo\":\"" + cardID + "\"}]}";
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
            }

            if (result > 0)
            {
                Message = "DeviceTask_ReadPermInfo_TaskSucess";
            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();

        }
        #endregion

        #region 恢复出厂设置
        /// <summary>
        /// 恢复出厂设置
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public string Initialize(string DeviceIDS, string Pwd)
        {
            int result = 0;

            string Message = "RestoreDeviceNo";
            // A factory restore is queued only after the login-password check, as with reset and
            // upgrade.
            if (Pwd == LoginUtil._user.PassWord)
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "RestoreDevice";
                model.TaskName = "恢复出厂设置";
                model.TaskStatus = 0;
                model.ActionType = true;
                DataTable dtCommand = new DataTable("TabCommand");
                dtCommand.Columns.Add("RestoreDevice", Type.GetType("System.String"));
                dtCommand.Rows.Add("");
                // The payload is a TabCommand entry with an empty RestoreDevice value, shared by
                // all listed devices.
                model.TaskContents = JSONhelper.DataTableToNameJson("TabCommand", dtCommand);

                int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
                for (int i = 0; i < DeviceIDList.Length; i++)
                {
                    DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }

                if (result > 0)
                {
                    Message = "RestoreDeviceOk";

                }
            }
            else
            {
                Message = "IsLoginPwd";
            }

            return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();

        }
        #endregion

        /// <summary>
        /// 依据人员权限多对多表下载权限组信息
        /// </summary>
        /// <param name="empId">人员ID</param>
        public void DownloadEmpCompetenceGroupByEmployee(int empId)
        {
            try
            {
                // Employees with direct permission rows are sent one combined TabUserPermInfo
                // payload. Otherwise the method falls back to their public authority groups.
                var empCompList = EmpCompetenceListBll.Instance.GetList(empId);
                if (empCompList.Count > 0)
                {
                    // Distinct group ids select the group records, and the DeviceID values of
                    // those records decide which devices receive the payload.
                    var competenceGroupDIds = empCompList.Select(t => t.CompetenceGroupDID).Distinct();
                    var compList = CompetenceListDBll.Instance.GetList(string.Join(",", competenceGroupDIds.ToArray()));
                    // Each row becomes one entry, with the regenerated CardID and with PermID
                    // taken from CompetenceGroupDID.
                    var itemList = empCompList.Select(item => new
                    {
                        CardID = FunTools.GenerateCardID(item.CardNo),
                        item.PassWord,
                        item.UserState,
                        item.ValidTimes,
                        item.ValidPeriodEnd,
                        item.OpenDoorTime,
                        PermID = item.CompetenceGroupDID,
                        item.DuressPwd
                    }).ToList();
                    var content = JSONhelper.ToJson(new
                    {
                        TabUserPermInfo = itemList
                    });
                    // The same payload goes to every distinct device of those groups.
                    this.DownloadEmpCompetenceGroupByContent(compList.Select(t => t.DeviceID).Distinct().ToList(), content);
                }
                else
                {
                    // The fallback collects the Id column of each public group row and hands the
                    // joined list to DownloadPermissonCommon with 0.
                    var comps = CompetenceListAuthorityBll.Instance.GetPublicEmpCompsByEmpID(empId);
                    if (comps.Rows.Count > 0)
                    {
                        List<string> ids = new List<string>();
                        foreach (DataRow dr in comps.Rows)
                        {
                            ids.Add(dr["Id"].ToString());
                        }
                        string compIds = string.Join(",", ids);
                        CompetenceListAuthorityGroupBll.Instance.DownloadPermissonCommon(compIds, 0);
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the employee id and not rethrown, so callers get no
                // failure signal.
                LogHelper.logger.Error("DownloadEmpCompetenceGroupByEmployee(),依据人员ID(" + empId + "),下载人员权限出现异常", ex);
            }
        }


        public void DownLoadDevCompetenceByCardID(string cardID, bool disable)
        {
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetEmpCompetence";
            model.TaskName = "设置人员权限";
            model.ActionType = true;
            model.TaskStatus = 0;
            // The card's permission rows are read. Each gets a regenerated CardID, and UserState 1
            // when disable is true or 0 otherwise.
            DataTable dtCardList = CardlistDal.Instance.GetEmpCompetenceBy(cardID);
            if (dtCardList.Rows.Count > 0)
            {
                for (int i = 0; i < dtCardList.Rows.Count; i++)
                {
                    string test = dtCardList.Rows[i]["CardID"].ToString();
                    dtCardList.Rows[i]["CardID"] = FunTools.GenerateCardID(test);
                    dtCardList.Rows[i]["UserState"] = disable? 1:0;//禁用/启用
                }
                // For each PermID the matching rows are copied into a schema clone and sent to
                // every device linked to that group.
                DataTable dtCardListPerm = CardlistDal.Instance.GetEmpCompetenceByToPermID(cardID);
                for (int i = 0; i < dtCardListPerm.Rows.Count; i++)
                {
                    int PermID = Convert.ToInt32(dtCardListPerm.Rows[i]["PermID"]);
                    DataTable dtTarget = new DataTable();

                    dtTarget = dtCardList.Clone();
                    DataRow[] rows = dtCardList.Select(string.Format("PermID={0}", PermID));//获取要复制的数据行

                    for (int j = 0; j < rows.Length; j++)//循环复制需要的数据
                    {
                        DataRow dr = rows[j];
                        dtTarget.Rows.Add(dr.ItemArray);
                    }

                    model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", dtTarget);
                    DataTable dtDev = CardlistDal.Instance.GetDeviceCompetenceListTo(PermID);
                    foreach (DataRow dr in dtDev.Rows)
                    {
                        DataTable dtSN = CardlistDal.Instance.GetDeviceSerialNumberBy(Convert.ToInt32(dr["DeviceID"]));
                        // Devices without a serial-number row are skipped instead of throwing.
                        if (dtSN.Rows.Count > 0)
                        {
                            model.DeviceSerialNumber = dtSN.Rows[0]["DeviceSerialNumber"].ToString();
                            model.DeviceID = Convert.ToInt32(dr["DeviceID"]);
                            model.TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 依据设备列表,权限规则内容下载设备权限
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="taskContents"></param>
        /// <returns></returns>
        public int DownloadEmpCompetenceGroupByContent(List<int> devices, string taskContents)
        {
            // TaskSetTime is stamped once, so all devices share the same time. Only DeviceID and
            // DeviceSerialNumber change per pass.
            DeviceTaskModel model = new DeviceTaskModel()
            {
                TaskCommand = "SetEmpCompetence",
                TaskName = "设置人员权限",
                ActionType = true,
                TaskStatus = 0,
                TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                TaskContents = taskContents
            };
            int result = 0;
            for (int i = 0; i < devices.Count; i++)
            {
                // Each device is tried on its own, so one failure does not stop the others.
                try
                {
                    DataTable dtDSN = DeviceListDal.Instance.GetDeviceSerialNumberBy(devices[i]);
                    model.DeviceID = devices[i];
                    if (dtDSN.Rows.Count > 0)
                    {
                        model.DeviceSerialNumber = dtDSN.Rows[0]["DeviceSerialNumber"].ToString();
                    }
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
                catch (Exception exInner)
                {
                    LogHelper.logger.Error("DownloadEmpCompetenceGroupByContent()方法出现异常错误.", exInner);
                    // A failure sets result to -1, but a later device's insert replaces it. The
                    // return value reflects the last device only.
                    result = -1;
                }
            }

            return result;
        }
        #region 反潜回配置
        public int SetAntiPassback(List<int> DeviceIDList)
        {
            int result = 0;
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "AntiPassbackConfig";
                model.TaskName = "设置反潜回配置";
                model.ActionType = true;
                model.TaskStatus = 0;
                for (int i = 0; i < DeviceIDList.Count; i++)
                {
                    // The configuration table comes from AntiPassbackBll for each device. With no
                    // rows, an empty TabAntiPassbackConfig array is queued.
                    DataTable dt = AntiPassbackBll.Instance.GetDataTable(DeviceIDList[i]);

                    if (dt.Rows.Count > 0)
                    {
                        model.TaskContents = JSONhelper.DataTableToNameJson("TabAntiPassbackConfig", dt);

                    }
                    else
                    {
                        model.TaskContents = "{\"TabAntiPassbackConfig\":[]}";

                    }
                    DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
            }
            catch (Exception ex)
            {
                // One exception stops the remaining devices. It is logged, and the last id reached
                // is returned.
                LogHelper.logger.Error("SetAntiPassback(),下载反潜回配置表(设备ID:" + DeviceIDList + ")出现异常", ex);
            }
            return result;
        }

        /// <summary>
        /// 清除反潜回配置
        /// </summary>
        /// <param name="DeviceIDS">设备ID列表</param>
        /// <returns></returns>
        public int DeleteAntiPassback(List<int> DeviceIDS)
        {
            int result = 0;
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "AntiPassbackConfig";
                model.TaskName = "设置反潜回配置";
                model.ActionType = true;
                model.TaskStatus = 0;
                for (int i = 0; i < DeviceIDS.Count; i++)
                {
                    // Clearing uses the same AntiPassbackConfig command as SetAntiPassback, with a
                    // table that is always empty.
                    model.TaskContents = "{\"TabAntiPassbackConfig\":[]}";

                    DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDS[i]);
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDS[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("SetAntiPassback(),下载反潜回配置表(设备ID:" + DeviceIDS + ")出现异常", ex);
            }
            return result;
        }

        #endregion

        #region  反潜回区域
        /// <summary>
        /// 反潜回区域
        /// </summary>
        /// <param name="DeviceIDS"></param>
        /// <returns></returns>
        public int SetAntiPassArea(string DeviceIDS, string GroupLinkID)
        {
            int result = 0;
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "AntiPassArea";
                model.TaskName = "反潜回区域";
                model.ActionType = true;
                model.TaskStatus = 0;
                int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();
                for (int i = 0; i < DeviceIDList.Length; i++)
                {
                    // The area table depends only on GroupLinkID, so every listed device receives
                    // the same TabAntiPassArea content.
                    DataTable dt = AntiPassAreaDal.Instance.GetDataTable(GroupLinkID);

                    if (dt.Rows.Count > 0)
                    {
                        model.TaskContents = JSONhelper.DataTableToNameJson("TabAntiPassArea", dt);

                    }
                    else
                    {
                        model.TaskContents = "{\"TabAntiPassArea\":[]}";

                    }
                    DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
            }
            catch (Exception ex)
            {
                // The exception ends the loop. The id from the last successful device is still
                // returned.
                LogHelper.logger.Error("SetAntiPassback(),下载反潜回区域表(设备ID:" + DeviceIDS + ")出现异常", ex);
            }
            return result;

        }



        #endregion

        #region 反潜回跨控制器通信

        public int SetAntiPassAddr(int deviceid)
        {

            int result = 0;
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "AntiPassAddr";
                model.TaskName = "反潜回跨控制器通信";
                model.ActionType = true;
                model.TaskStatus = 0;
               // All devices are loaded to build the address list sent to this one controller.
               var devices= DeviceListDal.Instance.GetAll().ToList();
               if (devices != null && devices.Count > 0)
               {
                   // The list holds the DeviceIP of every other device whose IP is not empty. For
                   // devices 1, 2 and 3, where device 3 has an empty IP, device 1 receives only
                   // device 2's address.
                   var ipstring = JSONhelper.ObjToJson(devices.Where(t => t.DeviceID != deviceid && t.DeviceIP != "").Select(t => t.DeviceIP).ToList().Select(item => new { DeviceIP = item }));
                   model.TaskContents = "{\"TabAntiPassAddr\":" + ipstring + "}";
               }
               else
               {
                   model.TaskContents = "{\"TabAntiPassAddr\":[]}";
                 
               }
                    // The target's own serial number is read after the list is built. An unknown
                    // deviceid throws into the catch and returns 0.
                    DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(deviceid);
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = deviceid;
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("SetAntiPassback(),下载反潜回跨控制器通信(设备ID:" + deviceid + ")出现异常", ex);
            }
            return result;

        }
        #endregion


        #region 设置黑名单
        public int SetBlackList(List<int> DeviceIDList)
        {
            int result = 0;
            try
            {
                DeviceTaskModel model = new DeviceTaskModel();
                model.TaskCommand = "SetTabBlackList";
                model.TaskName = "设置黑名单";
                model.ActionType = true;
                model.TaskStatus = 0;
                // The full blacklist is read once, for all devices.
                var blackList = BlackListBll.Instance.GetAllList();

                
                // First pass: every device gets an empty TabBlackList task before any entries are
                // sent.
                for (int i = 0; i < DeviceIDList.Count; i++)
                {
                    model.TaskContents = "{\"TabBlackList\":[]}";

                    DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");

                }

                // With no blacklist entries at all, these empty tasks are the only ones queued.
                if (blackList.Count == 0)
                {
                    return result;
                }

                for (int i = 0; i < DeviceIDList.Count; i++)
                {

                    // Entries are matched by comparing ObjectId with the device id as text, and
                    // each CardID is regenerated.
                    var dealList = blackList.AsQueryable().Where(item => item.ObjectId == DeviceIDList[i].ToString()).Select(item => new { CardID = FunTools.GenerateCardID(item.CardID) });
                    DataTable dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // A device with matches gets its list. A device without matches gets another
                    // empty list, because blackList.Count is positive at this point.
                    if (dealList.Count() > 0)
                    {

                        model.TaskContents = "{\"TabBlackList\":" + JSONhelper.ObjToJson(dealList) + "}";
                        result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                    }
                    else if (blackList.Count > 0)
                    {
                        model.TaskContents = "{\"TabBlackList\":[]}";
                        result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                    }

                }


            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("SetBlackList(),下载黑名单数据(设备ID:" + String.Join(",", DeviceIDList) + ")出现异常", ex);
            }
            return result;
        }
        #endregion

        #region 设置报警旁路功能参数

        /// <summary>
        /// 设置报警旁路功能参数
        /// </summary>
        /// <param name="deviceId">控制器ID</param>
        /// <param name="isDownloadNull">如果设置为空是否插入</param>
        /// <returns>是否成功</returns>
        public int SetAlarmByPass(int deviceId,bool isDownloadNull=true)
        {
            // The log object is shared by every insert in this call.
            var opLog = new QuameNex.Bll.LogBll<DeviceTaskModel>();
            try
            {
                // The serial number is read before the model is built, so an unknown device throws
                // into the catch and returns 0.
                var dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(deviceId);
              

                var model = new DeviceTaskModel()
                {
                    TaskCommand = "SetAlarmByPass",
                    TaskName = "设置报警旁路",
                    ActionType = true,
                    TaskStatus = 0,
                    DeviceID = deviceId,
                    DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString(),
                    TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")

                };
                var result = 0;
                var list = AlarmByPassDal.Instance.GetAllList(deviceId);
                // With isDownloadNull true, an empty TabAlarmByPass task is queued first. The real
                // list, or a second empty one, follows.
                if (isDownloadNull)
                {
                    model.TaskContents = "{\"TabAlarmByPass\":[]}";
                    model.TaskID = result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                    opLog.AddLog(model, model.TaskName);
                }


                if (list != null && list.Count() > 0)
                {
                    // Rows are ordered by DoorID and reduced to EventType, DoorID and ByPass.
                    var arr = list.AsQueryable().OrderBy(t => t.DoorID).Select(item => new
                    {
                        EventType = item.EventType,
                        DoorID = item.DoorID,
                        ByPass = item.ByPass
                    });
                    model.TaskContents = JSONhelper.ToJson(new { TabAlarmByPass = arr });


                    model.TaskID = result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");

                    opLog.AddLog(model, model.TaskName);
                }
                else
                {
                    model.TaskContents = "{\"TabAlarmByPass\":[]}";
                    model.TaskID = result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                    opLog.AddLog(model, model.TaskName);
                }
                // Returns the id of the last task inserted.
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error((QuameNex.Common.LogHelper.FormatMsgWithTitle("设置布撤防功能-布防设置参数", string.Format("方法异常,SetAlarmByPass,deviceId={0},isDownloadNull={1}", deviceId, isDownloadNull), "SetAlarmByPass()")), ex);

                return 0;
            }
        }
        #endregion

        #region 清除防拆蜂鸣

        /// <summary>
        /// 清除防拆蜂鸣
        /// </summary>
        /// <param name="DeviceIDS">需要清除设备防拆蜂鸣的控制器</param>
        /// <returns>清除防拆蜂鸣结果</returns>
        public string ClearDamageBeep(string DeviceIDS)
        {
            try
            {
                int result = 0;
                string Message = "设置清除防拆蜂鸣失败";
                int[] DeviceIDList = DeviceIDS.Split(',').Select(n => QuameNex.Common.PublicMethod.GetInt(n)).ToArray();

                for (int i = 0; i < DeviceIDList.Length; i++)
                {
                    // A new model is created for each device, so TaskSetTime is stamped per device
                    // here.
                    DeviceTaskModel model = new DeviceTaskModel()
                    {
                        TaskCommand = "ClearDamageBeep",
                        TaskName = "清除防拆蜂鸣",
                        ActionType = true,
                        TaskStatus = 0,
                        TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                    var dt2 = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceIDList[i]);
                    model.DeviceSerialNumber = dt2.Rows[0]["DeviceSerialNumber"].ToString();
                    model.DeviceID = DeviceIDList[i];
                    // The payload is a fixed TabCommand literal with an empty ClearDamageBeep
                    // value.
                    model.TaskContents = "{\"TabCommand\":[{\"ClearDamageBeep\":\"\"}]}";
                    result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }

                if (result > 0)
                {
                    Message = "设置清除防拆蜂鸣成功。";
                }

                return new JsonMessage() { Data = result.ToString(), Message = Message, Success = result > 0 }.ToString();
            }
            catch (Exception ex)
            {
                // Exceptions are wrapped and rethrown, unlike most methods here, which log and
                // return 0.
                throw new Exception("ClearDamageBeep()执行出现错误,参数:", ex);
            }
        }

        #endregion
        #region 下载-清除权限组
        public void ClearCompetence(int DeviceID)
        {

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetCompetence";
            model.TaskName = "清空权限组";
            model.ActionType = true;
            model.TaskStatus = 0;
            // An empty TabPermission array under the SetCompetence command is what this class
            // queues to clear the groups. SetEmpCompetenceAll sends it before downloading.
            model.TaskContents = "{\"TabPermission\":[]}";
            DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
            model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
            model.DeviceID = DeviceID;
            model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            LogBll<DeviceTaskModel> log = new LogBll<DeviceTaskModel>();
            model.TaskID = result;
            // The clear task is logged under a fixed name, after its id has been copied into
            // TaskID.
            log.AddLog(model, "清空权限组");

        }

        #endregion
        #region 下载-清除权限组子表1

        public void ClearCompetenceChild1(int DeviceID)
        {

            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetCompetence";
            model.TaskName = "清空权限组";
            model.TaskName += "-权限组子表1";
            model.ActionType = true;
            model.TaskStatus = 0;
            // The child table is cleared with an empty TabPermChild array, under the same
            // SetCompetence command used by SetCompetenceChild1.
            model.TaskContents = "{\"TabPermChild\":[]}";
            DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
            model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
            model.DeviceID = DeviceID;
            model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
            LogBll<DeviceTaskModel> log = new LogBll<DeviceTaskModel>();
            model.TaskID = result;
            // Logged like the group clear, using the combined child-table name.
            log.AddLog(model, "清空权限组-权限组子表1");


        }
        #endregion

        #region 下载-清除人员权限
        public void ClearEmpCompetence(int DeviceID)
        {
            DeviceTaskModel model = new DeviceTaskModel();
            model.TaskCommand = "SetEmpCompetence";
            model.TaskName = "清空人员权限";
            model.ActionType = true;
            model.TaskStatus = 0;
            // Employee permissions are cleared with an empty TabUserPermInfo array. No operation
            // log entry is written here.
            model.TaskContents = "{\"TabUserPermInfo\":[]}";
            DataTable dt = DeviceListDal.Instance.GetDeviceSerialNumberBy(DeviceID);
            model.DeviceSerialNumber = dt.Rows[0]["DeviceSerialNumber"].ToString();
            model.DeviceID = DeviceID;
            model.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            int result = DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
        }
        #endregion

        #region 设置公用
        public void SetDeviceCom(int[] deviceIds, List<CompetenceListAuthorityEmployeeModel> empComps)
        {
            try
            {
                // For each device the common authority groups are sent in batches of 60 rows. A
                // null empComps selects the three-argument lookup; otherwise only groups for the
                // given employees are looked up.
                foreach (var deviceId in deviceIds)
                {
                    DeviceTaskModel model = new DeviceTaskModel()
                    {
                        TaskCommand = "SetCompetence",
                        TaskName = "设置权限组-公共",
                        ActionType = true,
                        TaskStatus = 0,
                        TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                   

                    // Devices that cannot be found are skipped without a message.
                    var device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");//获取设备信息
                    if (device != null)
                    {
                        DataTable dt = null;
                        if (empComps == null)
                        {
                            dt = CompetenceListAuthorityBll.Instance.FindCompetenceListAuthorityDataTable(deviceId,null,null);
                        }
                        else
                        {
                            dt = CompetenceListAuthorityBll.Instance.FindCompetenceListAuthorityDataTable(deviceId, empComps);
                        }
                       
                        if (dt!=null&&dt.Rows.Count > 0)
                        {
                            DataTable tempDt = dt.Clone();
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                tempDt.Rows.Add(dt.Rows[i].ItemArray);
                                // A batch is flushed at 60 rows or at the last row, so 130 rows
                                // give tasks of 60, 60 and 10.
                                if (tempDt.Rows.Count == 60 || i == dt.Rows.Count - 1)
                                {
                                    model.DeviceID = deviceId;
                                    model.DeviceSerialNumber = device.DeviceSerialNumber;
                                    model.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", tempDt);
                                    // Each batch gets the True/False to 1/0 rewrite before insert.
                                    model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                    // Rows are cleared after each insert, so the clone is reused
                                    // for the next batch.
                                    tempDt.Rows.Clear();
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception is wrapped and rethrown. SetEmpCompetence and SetEmpCompetenceAll
                // catch it and record the SetCom message.
                throw new Exception("Execute()执行出现错误,参数:", ex);
            }
        }
        #endregion

        #region 设置权限组子表1-公共
        public void SetCompetencePermChild1(int[] deviceIds)
        {
            try
            {
                // Runs only on the banking version. For each device, child-table rows are
                // flattened into PermChild1, FieldName and FieldValue entries and sent in batches
                // of 199 entries.
                if (ConfigHelper.IsBankingVersion())
                {
                    foreach (var deviceId in deviceIds)
                    {

                        DeviceTaskModel model = new DeviceTaskModel()
                        {
                            TaskCommand = "SetCompetencePermChild1",
                            TaskName = "设置权限组-权限组子表1-公共",
                            ActionType = true,
                            TaskStatus = 0,
                            TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        };
                        var device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");//获取设备信息
                        if (device != null)
                        {
                            DataTable dt = CompetenceListAuthorityBll.Instance.FindCompetenceListAuthorityPermChild1DataTable(deviceId);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                model.DeviceID = deviceId;
                                model.DeviceSerialNumber = device.DeviceSerialNumber;
                                #region 拼装子表数据
                                List<object> tabPermInfoList = new List<object>();
                                foreach (DataRow row in dt.Rows)
                                {
                                    var permChild1 = ConvertHelper.ToString(row["PermChild1"], "");
                                    foreach (DataColumn col in dt.Columns)
                                    {
                                        if (col.ColumnName.ToLower() != "PermChild1".ToLower())
                                        {
                                            tabPermInfoList.Add(new { PermChild1 = permChild1, FieldName = col.ColumnName, FieldValue = row[col.ColumnName] });
                                            // At 199 entries a task is inserted and the list
                                            // cleared, so one row's columns can be split across
                                            // two tasks.
                                            if (tabPermInfoList.Count == 199)
                                            {
                                                var jsonString = JSONhelper.ToJson(tabPermInfoList);
                                                model.TaskContents = "{\"TabPermChild\":" + jsonString + "}";
                                                DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                                tabPermInfoList.Clear();
                                            }
                                        }
                                    }
                                }
                                // After the loop, fewer than 199 entries always remain, so this
                                // final insert always runs with the rest. The rest can be empty
                                // when the total was a multiple of 199.
                                if (tabPermInfoList.Count < 199)
                                {
                                    var jsonString = JSONhelper.ToJson(tabPermInfoList);
                                    model.TaskContents = "{\"TabPermChild\":" + jsonString + "}";
                                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                }
                                #endregion
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ExecuteBy()执行出现错误,参数:" + JSONhelper.ObjToJson(deviceIds), ex);
            }

        }
        #endregion

        #region 设置人员权限-公共
        public void SetEmpCom(int[] deviceIds, string empIds = "")
        {
            // There is no try/catch here, so exceptions reach the caller, which records them as
            // the SetCom failure.
            foreach (var deviceId in deviceIds)
            {
                DeviceTaskModel model = new DeviceTaskModel()
                {
                    TaskCommand = "SetEmpCompetence",
                    TaskName = "设置人员权限-公共",
                    ActionType = true,
                    TaskStatus = 0,
                    TaskSetTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };

                var device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");//获取设备信息
                if (device != null)
                {

                    // Rows are looked up per device with empIds passed through as given.
                    DataTable dt = CompetenceListAuthorityBll.Instance.FindCompetenceListAuthorityEmployeeDataTable(deviceId, empIds);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // CardID1 to CardID4 are removed so that only the regenerated CardID is
                        // sent.
                        dt.Columns.Remove("CardID1");
                        dt.Columns.Remove("CardID2");
                        dt.Columns.Remove("CardID3");
                        dt.Columns.Remove("CardID4");
                        foreach (DataRow row in dt.AsEnumerable())
                        {
                            // SetField writes the regenerated card id back into the same row
                            // before batching.
                            row.SetField<string>("CardID", FunTools.GenerateCardID(row["CardID"].ToString()));
                        }
                        DataTable tempDt = dt.Clone();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            tempDt.Rows.Add(dt.Rows[i].ItemArray);
                            // Batches close at 50 rows or at the last row, so 120 rows give 50, 50
                            // and 20.
                            if (tempDt.Rows.Count == 50 || i == dt.Rows.Count - 1)
                            {
                                model.DeviceID = deviceId;
                                model.DeviceSerialNumber = device.DeviceSerialNumber;
                                model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", tempDt);
                                model.TaskContents = model.TaskContents.Replace("True", "1").Replace("False", "0");
                                DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                tempDt.Rows.Clear();
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region 非远程确认开门时段
        /// <summary>
        /// Serialized by JSONhelper.ToJson into each TabNoRtConfirmPeriod entry. DoorID holds the
        /// door number as text, and the times keep the text found on each side of the dash.
        /// </summary>
        public class DoorNoRemoteTime
        {
            public string DoorID { get; set; }

            public string TimeStart { get; set; }

            public string TimeEnd { get; set; }
        }
        #endregion
    }
}
