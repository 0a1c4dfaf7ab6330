/*
 * Manages employee access permissions (EmpCompetenceList rows) and turns them into queued device
 * tasks. The simple members pass straight through to EmpCompetenceListDal. The batch methods add,
 * copy, update or delete permissions for comma-separated employee and card lists, taking passwords
 * from the Employee table through ComparePassword. When a download is asked for, the saved rows
 * are read back and their CardID values are converted with FunTools.GenerateCardID. The rows are
 * serialized as "TabUserPermInfo" JSON and inserted through DeviceTaskDal as "SetEmpCompetence"
 * tasks, one per target device. Most paths then queue a "SetCompetence" task per device that
 * carries that device's "TabPermission" table. Public batch methods report back as JsonMessage
 * strings built from a result count and a message key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using System;
using QuameNex.Common.Data;
using QuameNex.Bll;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// The class has no fields, so each call works only from its arguments, the DAL singletons and
    /// DataBaseCom._db.
    /// </summary>
    public class EmpCompetenceListBll
    {
        /// <summary>
        /// 实例对象
        /// </summary>
        public static EmpCompetenceListBll Instance
        {
            // Callers reach the class through this property; it hands back the object held by
            // SingletonProvider rather than creating a new one.
            get { return SingletonProvider<EmpCompetenceListBll>.Instance; }
        }

        /// <summary>
        ///根据条件查询员工权限
        /// </summary>
        /// <param name="where">查询条件</param>
        public IEnumerable<EmpCompetenceListModel> GetWhere(string where)
        {
            // The filter text reaches the DAL unchanged, so it must follow the " AND column=value"
            // form that GetByCardNo and GetList build.
            return EmpCompetenceListDal.Instance.GetWhere(where);
        }

        /// <summary>
        ///根据卡号查询员工权限
        /// </summary>
        /// <param name="cardNo">卡号</param>
        public EmpCompetenceListModel GetByCardNo(string cardNo)
        {
            // A null card number becomes an empty string, and single quotes are doubled so the
            // value stays inside the quoted literal; O'1 becomes O''1. The first matching row is
            // returned, or null when there is none.
            return EmpCompetenceListDal.Instance.GetWhere($" AND CardNo='{(cardNo ?? "").Replace("'", "''")}'").FirstOrDefault();
        }

        /// <summary>
        /// 添加员工权限
        /// </summary>
        /// <param name="model"></param>
        public int Add(EmpCompetenceListModel model)
        {
            // Add, Update and Delete(int) hand the model or key to the DAL and return its count
            // unchanged, with no logging or device tasks.
            return EmpCompetenceListDal.Instance.Insert(model);
        }

        /// <summary>
        /// 修改权限
        /// </summary>
        /// <returns></returns>
        public int Update(EmpCompetenceListModel model)
        {
            return EmpCompetenceListDal.Instance.Update(model);
        }

        public int Delete(int keyid)
        {
            return EmpCompetenceListDal.Instance.Delete(keyid);
        }

        #region 添加修改员工授权
        /// <summary>
        /// 添加员工授权
        /// </summary> 
        /// <returns></returns>

        public string AddCompetenceList(EmpCompetenceListModel model, string empid, string cardid, int IsDownload, string devices)
        {
            // num is overwritten by every insert or update in the loop. Data and Success therefore
            // reflect the last employee handled, and msg keeps the last success text that was set.
            int num = 0;
            string msg = "AddFailed";
            // empid and cardid are parallel lists matched by position: "5,8" with "A1,B2" pairs
            // employee 5 with A1 and employee 8 with B2. cardid needs at least as many entries as
            // empid, or cardIds[i] throws.
            int[] ids = empid.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();
            string[] cardIds = cardid.Split(',');

            // One model is reused for every employee in the loop; the password is set again for
            // each employee.
            EmpCompetenceListModel mode = new EmpCompetenceListModel();
            mode.EmpCompetenceID = model.EmpCompetenceID;
            mode.CompetenceGroupDID = model.CompetenceGroupDID;
            mode.UserState = model.UserState;
            mode.ValidTimes = model.ValidTimes;
            mode.OpenDoorTime = model.OpenDoorTime;
            mode.Category = model.Category;
            mode.ValidPeriodEnd = model.ValidPeriodEnd;
            mode.ValidPeriodStart = model.ValidPeriodStart;
            // Password precedence starts here: the configured employee default, replaced by
            // model.PassWord when that is non-empty, and later by the Employee table password per
            // employee.
            mode.PassWord = ConfigHelper.EmployeePwd;
            mode.PresonPrmID = 0;
            mode.Arming = model.Arming;
            if (!string.IsNullOrEmpty(model.PassWord))
            {
                mode.PassWord = model.PassWord;
            }
            if (!string.IsNullOrEmpty(model.DuressPwd))
            {
                mode.DuressPwd = model.DuressPwd;
            }
            if (!string.IsNullOrEmpty(model.ValidPeriodEnd))
            {
                mode.ValidPeriodEnd = model.ValidPeriodEnd;
            }
            // Only the value 1 turns downloading on; any other number leaves IsDownload false and
            // skips the device tasks at the end.
            mode.IsDownload = false;
            if (IsDownload == 1)
            {
                mode.IsDownload = true;
            }

            // Maps EmpID to the password from the Employee table. Indexing it with an id that has
            // no Employee row gives null, which is read below as an empty password.
            var hashpassList = ComparePassword(empid);
            // The starting password is saved because the model is shared across passes; without
            // this, an employee with no Employee password would inherit the previous employee's
            // one.
            string defaultPassWord = mode.PassWord;

            for (int i = 0; i < ids.Length; i++)
            {
                mode.EmployeeID = ids[i];
                mode.CardNo = cardIds[i];
                //如果考勤系统中密码和yyyyy中密码不一致 则使用考勤系统的密码 启用认证使用到
                string temp = Convert.ToString(hashpassList[ids[i]]);
                if (!string.IsNullOrEmpty(temp))
                {
                    mode.PassWord = temp;
                }
                else
                {
                    mode.PassWord = defaultPassWord;
                }

                //已添加过员工进行修改
                DataTable dt = EmpCompetenceListDal.Instance.GetEntityByCardNo(mode.CardNo, mode.Category);
                if (dt.Rows.Count > 0)
                {
                    mode.EmpCompetenceID = ConvertHelper.ToInt32(dt.Rows[0]["EmpCompetenceID"], 0);
                    num = EmpCompetenceListDal.Instance.Update(mode, "empcompetenceid", mode.EmpCompetenceID.ToString());
                    if (num > 0)
                    {
                        msg = "EditSuccessfully";
                        OperateLogBll.Log("修改人员权限", "人员权限id:" + mode.EmpCompetenceID + "", OperationType.Update);
                    }
                }
                else
                {
                    num = EmpCompetenceListDal.Instance.InsertIdentityBy(mode, "empcompetenceid");
                    if (num > 0) msg = "AddSuccessfully";
                }
            }

            // Downloading depends on the last pass's num. Category 1 sends personal permissions to
            // the listed devices, and any other category goes through the group overload with the
            // model's permission group.
            if (num > 0 && IsDownload == 1)
            {
                if (mode.Category == 1)
                {
                    //人
                    DownloadEmpPremissionPerson(empid, devices, mode.Category, 0);
                }
                else
                {
                    //部门
                    DownloadEmpPremissionGroup(empid, mode.CompetenceGroupDID, mode.Category, 0);
                }
            }

            // Data is the count as text, for example "1", and Message is one of the keys set
            // above.
            return new JsonMessage { Data = num.ToString(), Message = msg, Success = num > 0 }.ToString();
        }

        /// <summary>
        /// 下发权限组
        /// </summary>
        /// <param name="empid">员工ID</param>
        /// <param name="competenceGroupDID">权限组</param>
        public void DownloadEmpPremissionGroup(string empid, int competenceGroupDID, int category = 0, int userState = 0)
        {
            // One task object is reused for every device; each pass sets only the device fields
            // and time before inserting again, so the other fields stay the same.
            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "SetEmpCompetence";
            task.TaskName = "设置人员权限";
            task.ActionType = true;
            task.TaskStatus = 0;
            //根据员工ID取权限生成任务
            DataTable dt = EmpCompetenceListDal.Instance.GetByEmpIDsAndGroupID(competenceGroupDID, empid, category);
            int count = dt.Rows.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // Each CardID is replaced by FunTools.GenerateCardID's result for it before
                    // serialization.
                    dt.Rows[i]["CardID"] = FunTools.GenerateCardID(dt.Rows[i]["CardID"].ToString());
                    // A userState of 0 keeps each row's stored state; any positive value overrides
                    // every row.
                    if (userState > 0)
                    {
                        dt.Rows[i]["UserState"] = userState;
                    }
                }
                // DataColumnCollection.Remove throws ArgumentException for a missing column, so
                // the query must return all four of these columns.
                dt.Columns.Remove("CardID1");
                dt.Columns.Remove("CardID2");
                dt.Columns.Remove("CardID3");
                dt.Columns.Remove("CardID4");

                // The JSON is built once, so every access device of the group gets the same rows.
                task.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", dt);
                //根据权限组ID，取设备下发
                DataTable CompDTest = CompetenceGroupDDal.Instance.GetAccessDevices(competenceGroupDID);
                List<string> deviceIds = new List<string>();
                foreach (DataRow dr in CompDTest.Rows)
                {
                    var devId = dr["DeviceID"].ToString();
                    deviceIds.Add(devId);
                    task.DeviceSerialNumber = dr["DeviceSerialNumber"].ToString();
                    task.DeviceID = Convert.ToInt32(devId);
                    task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                }
                // After the person tasks, the group definitions for the same devices are queued
                // with category 0.
                DownloadCompetenceGroup(deviceIds, 0);
            }
        }

        /// <summary>
        /// 下发权限组
        /// </summary>
        /// <param name="empid">员工ID</param>
        /// <param name="competenceGroupDID">权限组</param>
        public void DownloadEmpPremissionGroup(string empid, int IsDownload, int competenceGroupDID, string cardNo, int category = 0, int userState = 0)
        {
            // Nothing is queued unless IsDownload is exactly 1.
            if (IsDownload != 1)
            {
                return;
            }
            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "SetEmpCompetence";
            task.TaskName = "设置人员权限";
            task.ActionType = true;
            task.TaskStatus = 0;
            //根据员工ID取权限生成任务
            DataTable getUserPerm = EmpCompetenceListDal.Instance.GetEmpCompetenceByCardNos(empid, category, cardNo);
            if (getUserPerm.Rows.Count > 0)
            {
                for (int i = 0; i < getUserPerm.Rows.Count; i++)
                {
                    getUserPerm.Rows[i]["CardID"] = FunTools.GenerateCardID(getUserPerm.Rows[i]["CardID"].ToString());
                    if (userState > 0)
                    {
                        getUserPerm.Rows[i]["UserState"] = userState;
                    }
                }
                // One task payload is built per permission group id found for these employees, and
                // it is sent only to that group's devices.
                DataTable exPermId = EmpCompetenceListDal.Instance.GetEmpCompetenceByCardNosToPermID(empid, category);
                for (int k = 0; k < exPermId.Rows.Count; k++)
                {
                    int permId = Convert.ToInt32(exPermId.Rows[k]["PermID"]);
                    DataTable dt = new DataTable();
                    // Clone copies only the schema. Rows are added from ItemArray copies because a
                    // DataRow cannot belong to two tables.
                    dt = getUserPerm.Clone();
                    // The filter is a DataTable expression, for example "PermID=3", that picks the
                    // rows of one group.
                    foreach (DataRow dr in getUserPerm.Select($"PermID={permId}"))
                    {
                        dt.Rows.Add(dr.ItemArray);
                    }
                    task.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", dt);
                    //根据权限组ID，取设备下发
                    DataTable getCompDByDeviceId = EmpCompetenceListDal.Instance.GetDeviceCompetenceListTo(permId);
                    foreach (DataRow dr in getCompDByDeviceId.Rows)
                    {
                        // Devices with no DeviceList serial row are skipped instead of getting a
                        // task.
                        DataTable serialNumber = DeviceListDal.Instance.GetDeviceSerialNumberBy(Convert.ToInt32(dr["DeviceID"]));
                        if (serialNumber.Rows.Count > 0)
                        {
                            task.DeviceSerialNumber = serialNumber.Rows[0]["DeviceSerialNumber"].ToString();
                            task.DeviceID = Convert.ToInt32(dr["DeviceID"]);
                            task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                        }
                    }

                }
                // The group definitions sent afterwards go to the devices of competenceGroupDID,
                // not to the devices used in the permission loop above.
                List<CompetenceListDModel> compDList = CompetenceListDBll.Instance.GetList(competenceGroupDID.ToString());
                List<string> deviceIds = new List<string>();
                // The Contains check removes repeats: entries for devices 4, 4 and 7 give ["4",
                // "7"].
                compDList.ForEach(item =>
                {
                    if (!deviceIds.Contains(item.DeviceID.ToString()))
                    {
                        deviceIds.Add(item.DeviceID.ToString());
                    }
                });
                DownloadCompetenceGroup(deviceIds, 0);
            }

        }

        /// <summary>
        /// 添加人员权限组下发任务到数据库
        /// </summary>
        /// <param name="DeviceIDs"></param>
        public void DownloadCompetenceGroup(List<string> DeviceIDs, int category = 0)
        {
            // All devices share one task object; only the contents, device fields, time and TaskID
            // change between inserts.
            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "SetCompetence";
            task.TaskName = "设置权限组";
            task.ActionType = true;
            task.TaskStatus = 0;
            int id = 0;
            foreach (string deviceId in DeviceIDs)
            {
                // ConvertHelper.ToInt32 is given 0 as its fallback for text it cannot convert.
                int devID = ConvertHelper.ToInt32(deviceId, 0);

                //根据设备ID取权限组生成任务
                DataTable dt = DeviceCompetenceListDal.Instance.GetDeviceCompetenceListBy(devID, category);
                if (dt.Rows.Count > 0)
                {
                    task.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", dt);
                    // This plain text replacement runs over the whole JSON string, so boolean
                    // values reach the device as 1 or 0.
                    task.TaskContents = task.TaskContents.Replace("True", "1").Replace("False", "0");
                    //根据设备ID，取设备序列号
                    DataTable dt1 = DeviceListDal.Instance.GetDeviceSerialNumberBy(devID);
                    // The device must have a DeviceList row, because Rows[0] throws on an empty
                    // result.
                    task.DeviceSerialNumber = dt1.Rows[0]["DeviceSerialNumber"].ToString();
                    task.DeviceID = devID;
                    task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    id = DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");

                    //记录行为日志
                    var log = new LogBll<DeviceTaskModel>();
                    // The new task id is copied into the model before logging, so the log entry
                    // records the inserted task.
                    task.TaskID = id;
                    log.AddLog(task, task.TaskName);
                }
            }
        }

        /// <summary>
        /// 下发个人权限
        /// </summary>
        /// <param name="empid"></param>
        private void DownloadEmpPremissionPerson(string empid, string devices, int category = 1, int userState = 0)
        {
            // The task name gets a personal suffix only for category 1.
            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "SetEmpCompetence";
            task.TaskName = "设置人员权限";
            task.ActionType = true;
            task.TaskStatus = 0;
            var taskName = task.TaskName;
            if (category == 1)
            {
                task.TaskName = taskName + "-个人";
            }
            //根据员工ID取权限生成任务
            string[] deviceArr = devices.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var DeviceIDs = new List<string>();
            foreach (var item in deviceArr)
            {
                // Empty entries are dropped and repeats are skipped: "3,3,,5" gives ["3", "5"].
                if (!DeviceIDs.Contains(item))
                {
                    DeviceIDs.Add(item.ToString());
                }
            }

            // The personal rows are sent as is; no CardID1 to CardID4 columns are removed on this
            // path.
            DataTable dt = EmpCompetenceListDal.Instance.GetEmpCompetenceByCardNosPreson(empid, category);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dt.Rows[i]["CardID"] = FunTools.GenerateCardID(dt.Rows[i]["CardID"].ToString());
                    if (userState > 0)
                    {
                        dt.Rows[i]["UserState"] = userState;
                    }
                }
                task.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", dt);

                foreach (string deviceId in DeviceIDs)
                {
                    //根据设备ID，取设备序列号
                    DataTable dt1 = DeviceListDal.Instance.GetDeviceSerialNumberBy(Convert.ToInt32(deviceId));
                    if (dt1.Rows.Count > 0)
                    {
                        task.DeviceSerialNumber = dt1.Rows[0]["DeviceSerialNumber"].ToString();
                        task.DeviceID = Convert.ToInt32(deviceId);
                        task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                    }
                }

                // The per-device permission lists for these same employees are queued only when
                // permission rows were found.
                DownloadCompetencePreson(DeviceIDs, empid, category);
            }
        }

        /// <summary>
        /// 添加人员权限组下发任务到数据库
        /// </summary>
        /// <param name="DeviceIDs"></param>
        private void DownloadCompetencePreson(List<string> DeviceIDs, string empid, int category = 1)
        {
            int id = 0;
            foreach (string deviceId in DeviceIDs)
            {
                // Unlike DownloadCompetenceGroup, each device gets a fresh task object, so no
                // field carries over between devices.
                DeviceTaskModel task = new DeviceTaskModel();
                task.TaskCommand = "SetCompetence";
                task.TaskName = "设置人员权限";
                task.ActionType = true;
                task.TaskStatus = 0;
                var taskName = task.TaskName;
                if (category == 1)
                {
                    task.TaskName = taskName + "-个人";
                }
                int devID = ConvertHelper.ToInt32(deviceId, 0);

                //根据设备ID取权限组生成任务
                DataTable dt = DeviceCompetenceListDal.Instance.GetDeviceCompetenceListByPreson(empid, devID, category);
                if (dt.Rows.Count > 0)
                {
                    task.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", dt);
                    task.TaskContents = task.TaskContents.Replace("True", "1").Replace("False", "0");
                    //根据设备ID，取设备序列号
                    DataTable dt1 = DeviceListDal.Instance.GetDeviceSerialNumberBy(devID);
                    // As in DownloadCompetenceGroup, a device without a DeviceList row makes
                    // Rows[0] throw.
                    task.DeviceSerialNumber = dt1.Rows[0]["DeviceSerialNumber"].ToString();
                    task.DeviceID = devID;
                    task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    id = DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");

                    //记录行为日志
                    var log = new LogBll<DeviceTaskModel>();
                    task.TaskID = id;
                    log.AddLog(task, task.TaskName);
                }
            }
        }
        #endregion

        #region 修改授权
        public string UpdateCompetenceList(EmpCompetenceListModel model, int IsDownload)
        {
            int num = 0;
            // num stays at 0 unless the update below changes at least one row.
            string msg = "UpdateFailed";
            // An employee with no Employee row gives null, which is read as an empty password.
            string temp = Convert.ToString(ComparePassword(model.EmployeeID.ToString())[model.EmployeeID]);
            if (!string.IsNullOrEmpty(temp))
            {
                model.PassWord = temp;
            }
            if (string.IsNullOrEmpty(model.PassWord))
            {
                model.PassWord = "1111";
            }
            // A null end date is stored as an empty string.
            if (string.IsNullOrEmpty(model.ValidPeriodEnd))
            {
                model.ValidPeriodEnd = "";
            }
            // The update is keyed on model.EmpCompetenceID, so the caller must supply an existing
            // id.
            num = EmpCompetenceListDal.Instance.Update(model, "empcompetenceid", model.EmpCompetenceID.ToString());
            // The device tasks are queued whenever IsDownload is 1, even when the update changed
            // no rows.
            if (IsDownload == 1)
            {
                //参数：员工ID 权限组DID 分类 用户状态
                DownloadEmpPremissionGroup(model.EmployeeID.ToString(), model.CompetenceGroupDID, model.Category, 0);
            }

            if (num > 0) msg = "UpdateSuccess";
            return new JsonMessage { Data = num.ToString(), Message = msg, Success = num > 0 }.ToString();
        }
        #endregion

        #region 删除授权
        /// <summary>
        /// 删除授权
        /// </summary>
        /// <param name="EmpCompetenceIDS"></param> 
        /// <returns></returns>
        public string DeleteEmpCompetenceList(string EmpCompetenceIDS)
        {
            // Any exception is logged and turned into a DeleteFailed message with empty Data
            // instead of being thrown.
            try
            {
                int num = 0;
                string msg = "DeleteFailed";
                DeviceTaskModel task = new DeviceTaskModel();
                task.TaskCommand = "SetEmpCompetence";
                task.TaskName = "设置人员权限";
                task.ActionType = true;
                task.TaskStatus = 0;
                //根据员工ID取权限生成任务
                DataTable dt = EmpCompetenceListDal.Instance.GetByEmpCompetenceIDs(EmpCompetenceIDS);
                int count = dt.Rows.Count;
                for (int i = 0; i < count; i++)
                {
                    dt.Rows[i]["CardID"] = FunTools.GenerateCardID(dt.Rows[i]["CardID"].ToString());
                    // Every row is sent with UserState 1, so the devices receive the users as
                    // cancelled.
                    dt.Rows[i]["UserState"] = 1;//注销用户
                }
                dt.Columns.Remove("CardID1");
                dt.Columns.Remove("CardID2");
                dt.Columns.Remove("CardID3");
                dt.Columns.Remove("CardID4");


                List<DataRow> devCompList = new List<DataRow>();
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    devCompList.Add(dt.Rows[j]);
                }
                // Rows are grouped by DeviceID text: rows for devices 2, 2 and 5 give two tasks,
                // one with two rows and one with a single row.
                foreach (var group in devCompList.GroupBy(x => x["DeviceID"].ToString()))
                {
                    DataTable tempTable = dt.Clone();
                    foreach (var opdc in group)
                    {
                        tempTable.Rows.Add(opdc.ItemArray);
                    }
                    // DeviceID is only needed for grouping, so it is dropped from each device's
                    // payload.
                    tempTable.Columns.Remove("DeviceID");
                    task.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", tempTable);

                    DataTable serialNumber = DeviceListDal.Instance.GetDeviceSerialNumberBy(Convert.ToInt32(group.Key));
                    if (serialNumber.Rows.Count > 0)
                    {
                        task.DeviceSerialNumber = serialNumber.Rows[0]["DeviceSerialNumber"].ToString();
                        task.DeviceID = Convert.ToInt32(group.Key);
                        task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                    }
                }

                // Delete receives the same comma-separated id text that was used to read the rows.
                num = EmpCompetenceListDal.Instance.Delete(EmpCompetenceIDS);
                if (num > 0) msg = "DeleteSuccess";

                return new JsonMessage { Data = num.ToString(), Message = msg, Success = num > 0 }.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new JsonMessage { Data = "", Message = "DeleteFailed", Success = false }.ToString();
            }
        }
        #endregion

        /// <summary>
        /// 去员工表获取密码和权限表进行比对，用于启用认证判断。
        /// </summary>
        /// <param name="emplyoeeIds"></param>
        /// <returns></returns>
        public Hashtable ComparePassword(string emplyoeeIds)
        {
            // Empty or null input returns an empty table, and any lookup in it gives null.
            Hashtable result = new Hashtable();
            if (string.IsNullOrEmpty(emplyoeeIds))
            {
                return result;
            }
            // Each piece is run through PublicMethod.GetInt and written back as a number, so the
            // IN list holds only integers.
            string safeIds = string.Join(",", emplyoeeIds.Split(',').Select(n => PublicMethod.GetInt(n).ToString()).ToArray());
            string sql = "select * from  Employee where EmpID in(" + safeIds + ")";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql);

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow item in dt.Rows)
                {
                    //权限表中一个员工只有一条记录
                    if (!result.ContainsKey(item["EmpID"] ?? ""))
                    {
                        result.Add(item["EmpID"] ?? "", item["Pwd"] ?? "");
                    }

                }
            }
            return result;
        }

        #region//拷贝授权
        /// <summary>
        /// 拷贝员工授权
        /// </summary> 
        /// <returns></returns>

        public string CopyEmpCompetence(string empid, string cardid, int IsDownload, int oldEmpCompententID)
        {
            int num = 0;
            string msg = "AddFailed";
            // As in AddCompetenceList, the employee and card lists are matched by position, and
            // cardid needs at least as many entries as empid.
            int[] ids = empid.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();
            string[] cardIds = cardid.Split(',');
            // The source permission row is loaded by its key; a missing row ends the call with
            // AddFailed and Data "0".
            EmpCompetenceListModel oldModel = EmpCompetenceListDal.Instance.Get(oldEmpCompententID.ToString(), "empcompetenceid");

            if (oldModel is null)
            {
                return new JsonMessage { Data = num.ToString(), Message = msg, Success = num > 0 }.ToString();
            }
            CompetenceListModel compentModel = null;
            // Personal permissions (Category 1) also need the source employee's CompetenceList
            // row; if there is none, Data is "NotFind".
            if (oldModel.Category == 1)
            {
                compentModel = CompetenceListDal.Instance.GetWhere(" and Category='" + oldModel.Category + "' and ObjectID = '" + oldModel.EmployeeID + "'").FirstOrDefault();

                if (compentModel is null)
                {
                    return new JsonMessage { Data = "NotFind", Message = msg, Success = num > 0 }.ToString();
                }
            }
            // Only these fields are copied from the source. Card number, employee and password are
            // set per target in the loop below.
            EmpCompetenceListModel mode = new EmpCompetenceListModel
            {
                UserState = oldModel.UserState,
                ValidTimes = oldModel.ValidTimes,
                ValidPeriodEnd = oldModel.ValidPeriodEnd,
                OpenDoorTime = oldModel.OpenDoorTime,
                Category = oldModel.Category,
                CompetenceGroupDID = oldModel.CompetenceGroupDID,
                IsDownload = IsDownload == 1 ? true : false
            };

            var hashpassList = ComparePassword(empid);

            for (int i = 0; i < ids.Length; i++)
            {
                mode.EmployeeID = ids[i];
                mode.CardNo = cardIds[i];

                //如果考勤系统中密码和yyyyy中密码不一致 则使用考勤系统的密码 启用认证使用到
                string temp = Convert.ToString(hashpassList[ids[i]]);
                if (!string.IsNullOrEmpty(temp))
                {
                    mode.PassWord = temp;
                }
                else
                {
                    // The fallback order is the Employee table password, then the source row's
                    // password, then "1111".
                    mode.PassWord = !string.IsNullOrEmpty(oldModel.PassWord) ? oldModel.PassWord : "1111";
                }
                //已添加过员工进行修改
                int countRight = EmpCompetenceListDal.Instance.CountWhere(new { mode.CardNo, mode.Category });
                if (countRight > 0)
                {
                    num = EmpCompetenceListDal.Instance.UpdateEmpCompetenceListTo(mode);
                }
                else
                {
                    num = EmpCompetenceListDal.Instance.InsertIdentityBy(mode, "empcompetenceid");
                }
                if (mode.Category == 1)
                {
                    //人员
                    compentModel.ObjectID = ids[i];

                    CompetenceListModel getModel = CompetenceListDal.Instance.GetWhere(" and Category='" + oldModel.Category + "' and ObjectID = '" + ids[i] + "'").FirstOrDefault();
                    if (getModel != null)
                    {
                        compentModel.CompetenceListID = getModel.CompetenceListID;
                        num = CompetenceListDal.Instance.Update(compentModel, "competencelistid", compentModel.CompetenceListID.ToString());
                    }
                    else
                    {
                        num = CompetenceListDal.Instance.InsertIdentityBy(compentModel, "competencelistid");
                    }

                }

            }

            // num is reassigned by every write, including the task inserts below, so the final
            // Data is the value from the last write made.
            if (IsDownload == 1)
            {
                DeviceTaskModel task = new DeviceTaskModel();
                task.TaskCommand = "SetEmpCompetence";
                task.TaskName = "设置人员权限";
                task.ActionType = true;
                task.TaskStatus = 0;
                var taskName = task.TaskName;
                if (mode.Category == 1)
                {
                    task.TaskName = taskName + "-个人";
                }
                //根据员工ID取权限生成任务
                DataTable dt = EmpCompetenceListDal.Instance.GetEmpCompetenceByCardNos(empid, mode.Category);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var cardId = dt.Rows[i]["CardID"].ToString();
                        dt.Rows[i]["CardID"] = FunTools.GenerateCardID(cardId);
                    }

                    DataTable exPermId = EmpCompetenceListDal.Instance.GetEmpCompetenceByCardNosToPermID(empid, mode.Category);
                    for (int k = 0; k < exPermId.Rows.Count; k++)
                    {
                        int permId = Convert.ToInt32(exPermId.Rows[k]["PermID"]);
                        DataTable dtt = new DataTable();
                        dtt = dt.Clone();
                        foreach (DataRow dr in dt.Select($"PermID={permId}"))
                        {
                            dtt.Rows.Add(dr.ItemArray);
                        }
                        // The Category column is dropped when it is there; the ArgumentException
                        // thrown for a missing column is ignored.
                        try
                        {
                            dtt.Columns.Remove("Category");
                        }
                        catch (Exception)
                        {

                        }

                        task.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", dtt);
                        //根据权限组ID，取设备下发
                        DataTable getCompDByDeviceId = EmpCompetenceListDal.Instance.GetDeviceCompetenceListTo(permId);
                        foreach (DataRow dr in getCompDByDeviceId.Rows)
                        {
                            //根据设备ID，取设备序列号
                            DataTable dt1 = DeviceListDal.Instance.GetDeviceSerialNumberBy(Convert.ToInt32(dr["DeviceID"]));
                            if (dt1.Rows.Count > 0)
                            {
                                task.DeviceSerialNumber = dt1.Rows[0]["DeviceSerialNumber"].ToString();
                                task.DeviceID = Convert.ToInt32(dr["DeviceID"]);
                                task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                num = DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                            }
                        }
                    }
                }
            }
            if (num > 0) msg = "AddSuccessfully";
            return new JsonMessage { Data = num.ToString(), Message = msg, Success = num > 0 }.ToString();
        }
        #endregion
        #region//获取卡号信息
        /// <summary>
        /// 获取卡号信息
        /// </summary> 
        /// <returns></returns>

        public List<EmpCompetenceListModel> GetList(int employeeId)
        {
            // employeeId is an int, so the filter is always a plain number such as " AND
            // EmployeeID=12".
            return EmpCompetenceListDal.Instance.GetWhere($" AND EmployeeID={employeeId}").ToList();
        }
        #endregion

        #region 部门批允授权
        /// <summary>
        /// 部门批允授权
        /// </summary>
        /// <param name="model"></param>
        /// <param name="deptId"></param>
        /// <param name="competenceGroupDID"></param>
        /// <returns></returns>
        public string DeptSetCompetence(EmpCompetenceListModel model, int deptId, int competenceGroupDID)
        {
            // The caller's model is changed before the argument check: it always leaves with this
            // group and Category 0.
            model.CompetenceGroupDID = competenceGroupDID;
            model.Category = 0;
            if (deptId <= 0 || competenceGroupDID <= 0)
            {
                string msg = "AddFailed";
                return new JsonMessage { Message = msg, Success = false }.ToString();
            }
            // DptID is passed as a parameter. The subquery keeps only employees whose main CardID
            // is in Cardlist with IsSend 1 and IsLoss 0.
            string where = "select EmpID,CardID,CardID2,CardID3,CardID4 from Employee where  DptID=@DptID";
            //过滤挂失 和 制卡 卡号员工
            where += " and CardID in(select CardID from Cardlist where Cardlist.IsSend=1 and Cardlist.IsLoss=0)";
            DataTable EmployeesTable = DataBaseCom._db.ExecuteDataTable(where, new { DptID = deptId });
            if (EmployeesTable.Rows.Count <= 0)
            {
                // Data "10010" is returned both when the department has no such employees and when
                // none of them has a usable CardID.
                return new JsonMessage { Data = "10010", Success = false }.ToString();
            }
            List<string> cardIdList = new List<string>();
            List<string> EmpidList = new List<string>();
            foreach (DataRow dr in EmployeesTable.Rows)
            {
                // Blank card ids are skipped, and both lists grow together, so positions stay
                // paired for AddCompetenceList.
                if (!string.IsNullOrWhiteSpace(ConvertHelper.ToString(dr["CardID"])))
                {
                    EmpidList.Add(dr["EmpID"].ToString());
                    cardIdList.Add(dr["CardID"].ToString());
                }
            }
            if (EmpidList.Count <= 0 || cardIdList.Count <= 0)
            {
                return new JsonMessage { Data = "10010", Success = false }.ToString();
            }
            string empIds = string.Join(",", EmpidList.ToArray());
            string cards = string.Join(",", cardIdList.ToArray());
            // IsDownload is forced to 1, and Category 0 sends the tasks through the group path, so
            // the null devices list is never split.
            return AddCompetenceList(model, empIds, cards, 1, null);
        }
        #endregion
        public void DeleteEmpPremissionPerson(string empid, int competenceGroupDID)
        {
            //根据权限组编号选出对应的权限
            string sql = "select distinct DeviceID from CompetenceList where CompetenceGroupID in (select CompetenceGroupID from CompetenceListD where CompetenceGroupDID = " + competenceGroupDID + ")";
            // The device ids come from the CompetenceList rows of every CompetenceGroupID under
            // the given CompetenceGroupDID.
            DataTable dtDev = DataBaseCom._db.ExecuteDataTable(sql);
            // With no devices, the method returns without reading any permission rows.
            if (dtDev.Rows.Count == 0)
            {
                return;
            }
            var DeviceIDs = new List<string>();
            foreach (DataRow dr in dtDev.Rows)
            {
                if (!DeviceIDs.Contains(dr["DeviceID"].ToString()))
                {
                    DeviceIDs.Add(dr["DeviceID"].ToString());
                }
            }

            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "SetEmpCompetence";
            task.TaskName = "设置人员权限";
            task.ActionType = true;
            task.TaskStatus = 0;
            //根据员工ID取权限生成任务
            DataTable dt = EmpCompetenceListDal.Instance.GetEmpCompetenceByCardNosPreson(empid, 0);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dt.Rows[i]["CardID"] = FunTools.GenerateCardID(dt.Rows[i]["CardID"].ToString());
                    // UserState 1 sends each user as cancelled, as in DeleteEmpCompetenceList; no
                    // rows are deleted here.
                    dt.Rows[i]["UserState"] = 1; //注销用户
                }
                task.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", dt);

                foreach (string deviceId in DeviceIDs)
                {
                    //根据设备ID，取设备序列号
                    DataTable dt1 = DeviceListDal.Instance.GetDeviceSerialNumberBy(Convert.ToInt32(deviceId));
                    if (dt1.Rows.Count > 0)
                    {
                        task.DeviceSerialNumber = dt1.Rows[0]["DeviceSerialNumber"].ToString();
                        task.DeviceID = Convert.ToInt32(deviceId);
                        task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                    }
                }
            }
        }

        /// <summary>
        /// 根据员工ID获取权限组名称
        /// </summary>
        /// <param name="empID"></param>
        public string GetGroupNameByEmpID(int empID)
        {
            // empID is an int, so the interpolated WHERE clause holds only a number.
            string sql = $@"SELECT CD.CompetenceGroupDName FROM Employee E 
INNER JOIN EmpCompetenceList EC ON EC.EmployeeID=E.EmpID
INNER JOIN CompetenceGroupD CD ON CD.CompetenceGroupDID=EC.CompetenceGroupDID
WHERE E.EmpID={empID}";
            // The result is whatever ExecuteFiledValue returns for this join of employee,
            // permission and group tables.
            return DataBaseCom._db.ExecuteFiledValue(sql);
        }

        /// <summary>
        ///根据条件查询所有员工权限
        /// </summary>
        public IEnumerable<EmpCompetenceListModel> GetAll()
        {
            return EmpCompetenceListDal.Instance.GetAll();
        }

        /// <summary>
        /// 下发人员权限组
        /// </summary>
        /// <param name="empCompIds"></param>
        public void DownloadEmpComps(List<int> empCompIds)
        {
            // TaskSetTime is set once, so every task from this call carries the same time.
            DeviceTaskModel task = new DeviceTaskModel()
            {
                TaskCommand = "SetEmpCompetence",
                TaskName = "设置人员权限",
                ActionType = true,
                TaskStatus = 0,
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            //查询人员权限跟关联的设备编号
            DataTable dt = GetEmpCompsByIds(empCompIds);
            foreach (DataRow row in dt.Rows)
            {
                row["CardID"] = FunTools.GenerateCardID(row["CardID"].ToString());
            }
            var allRows = dt.Select().ToList();
            foreach (var group in allRows.GroupBy(x => x["DeviceID"].ToString()))
            {
                task.DeviceID = ConvertHelper.ToInt32(group.Key, 0);
                // All rows in a group share the device, so the first row's serial number stands
                // for the group.
                task.DeviceSerialNumber = group.First()["DeviceSerialNumber"].ToString();
                DataTable tempTable = dt.Clone();
                group.ToList().ForEach(x =>
                {
                    tempTable.Rows.Add(x.ItemArray);
                });
                //移除掉设备相关的列
                tempTable.Columns.Remove("DeviceID");
                tempTable.Columns.Remove("DeviceSerialNumber");

                //根据旧版本兼容以50为记录切割下发任务
                List<DataTable> SplitTables = DataTableHelper.SplitDataTable(tempTable, 50);
                for (var i = 0; i < SplitTables.Count; i++)
                {
                    task.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", SplitTables[i]);
                    // As in DownloadCompetenceGroup, the plain text replacement sends booleans as
                    // 1 or 0.
                    task.TaskContents = task.TaskContents.Replace("True", "1").Replace("False", "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                }
            }
        }

        /// <summary>
        /// 根据指定的权限组编号查询关联信息
        /// </summary>
        public DataTable GetEmpCompsByIds(List<int> empCompIds)
        {
            // The join with #Temp limits the rows to the requested permission ids. Each permission
            // is repeated for every device in its group's CompetenceListD rows.
            string sql = $@"select e.CardNo as CardID,UserState,ISNULL(Arming,0) as Arming,ValidTimes,ValidPeriodEnd,OpenDoorTime,E.CompetenceGroupDID PermID,Employee.Pwd as Passwd,
                            Employee.EmpName as Name,ValidPeriodStart,Employee.AntiPassEnable,D.DeviceID,D.DeviceSerialNumber
                           from EmpCompetenceList as e
                           inner join Employee on e.EmployeeId=Employee.EmpID
						   INNER JOIN CompetenceListD CD ON CD.CompetenceGroupDID=E.CompetenceGroupDID                           
						   INNER JOIN DeviceList D ON D.DeviceID=CD.DeviceID
						   INNER JOIN #Temp T ON T.EmpRightId=E.EmpCompetenceID";
            // The cast requires DataBaseCom._db to be a SqlServerDatabase; any other database type
            // throws InvalidCastException.
            var db = (SqlServerDatabase)DataBaseCom._db;
            DataTable resultTable;
            string createTempTableSql = "CREATE TABLE #TEMP(EmpRightId int not null);";
            // A #TEMP table lives only in the SQL Server session that created it, so creating it,
            // filling it and the final query must all share this connection.
            using (SqlConnection sqlConnection = db.GetConnection())
            {
                sqlConnection.Open();
                db.ExecuteNonQuery(createTempTableSql, sqlConnection);
                foreach (int Id in empCompIds)
                {
                    // Each id is an int, so the interpolated VALUES clause holds only a number;
                    // every id costs one round trip.
                    string insertString = $"INSERT INTO #TEMP VALUES({Id})";
                    db.ExecuteNonQuery(insertString, sqlConnection);
                }
                // An empty id list leaves #TEMP empty, and the query returns a table with no rows.
                resultTable = db.ExecuteDataTable(sqlConnection, sql, new object());
            }
            return resultTable;
        }

        /// <summary>
        /// 根据部门ID查询对应的人员授权
        /// </summary>
        /// <returns></returns>
        public List<int> GetIdsByDepartmentId(int dptId)
        {
            // dptId is an int, so the WHERE clause holds only a number.
            var sql = $@"SELECT EC.EmpCompetenceID FROM EmpCompetenceList EC
INNER JOIN Employee E ON EC.EmployeeID=E.EmpID
WHERE E.DptID={dptId}";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql);
            List<int> empCompIds = new List<int>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // A value ConvertHelper cannot convert becomes 0, its fallback. The list can be
                // passed straight to DownloadEmpComps.
                empCompIds.Add(ConvertHelper.ToInt32(dt.Rows[i]["EmpCompetenceID"], 0));
            }
            return empCompIds;
        }
    }
}
