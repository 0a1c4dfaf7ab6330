/*
 * Handles the business logic for permission groups (CompetenceGroupD rows). It checks that group
 * names and visitor permission IDs are unique, reads and writes through the CompetenceGroupDDal
 * singleton, logs changes through LogBll and returns the result as JsonMessage strings. It also
 * queues DeviceTask rows that tell access devices to set or delete a group's permissions. Delete
 * and shared-permission creation run inside a TransactionScope so their related inserts and
 * deletes commit together. DeleteGroup queues device delete tasks first, because those tasks are
 * built from permission rows that the later deletes remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Bll;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Model;
using System.Transactions;
using System.Data;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// Holds no fields; all state lives in the database behind the DAL singletons, so one shared
    /// instance is enough.
    /// </summary>
    public class CompetenceGroupDBll
    {
        /// <summary>
        /// The instance comes from SingletonProvider, so every caller in the process gets the same
        /// object.
        /// </summary>
        public static CompetenceGroupDBll Instance { get { return SingletonProvider<CompetenceGroupDBll>.Instance; } }

        /// <summary>
        /// Builds one node per group for a list or tree widget, sorted by ascending
        /// CompetenceGroupDID, with every node using the same icon class.
        /// </summary>
        public string CompetenceGroupJson()
        {
            // Example: a group with ID 3 named "Lobby" becomes {id:3, text:"Lobby",
            // iconCls:"icon-bullet_green", attributes:{CompetenceGroupDID:3,
            // CompetenceGroupDName:"Lobby", Remark:...}}.
            string jsonData = JSONhelper.ToJson(CompetenceGroupDDal.Instance.GetAll().ToList()
            .OrderBy(n => n.CompetenceGroupDID)
            .Select(n => new
            {
                id = n.CompetenceGroupDID,
                text = n.CompetenceGroupDName,
                iconCls = "icon-bullet_green",
                attributes = new
                {
                    CompetenceGroupDID = n.CompetenceGroupDID,
                    CompetenceGroupDName = n.CompetenceGroupDName,
                    Remark = n.Remark
                }
            }));
            return jsonData;
        }

        /// <summary>
        /// 按权限组名称查找对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public CompetenceGroupDModel GetByName(string name)
        {
            // The second argument names the column to match, so this looks the group up by its
            // name, not by its key.
            return CompetenceGroupDDal.Instance.Get(name, "CompetenceGroupDName");
        }

        public int Add(CompetenceGroupDModel model)
        {
            return CompetenceGroupDDal.Instance.Insert(model);
        }

        public int Update(CompetenceGroupDModel model)
        {
            return CompetenceGroupDDal.Instance.Update(model);
        }

        public int Delete(int keyid)
        {
            return CompetenceGroupDDal.Instance.Delete(keyid);
        }

        /// <summary>
        /// 查找权限组名称是否已存在
        /// </summary>
        /// <param name="CompetenceGroupDName"></param>
        /// <param name="CompetenceGroupDID"></param>
        /// <returns></returns>
        public bool HasComGroupBy(string CompetenceGroupDName, int CompetenceGroupDID = 0)
        {
            // Loads every group and compares in memory with exact string equality. The excluded ID
            // lets an update ignore its own row. Example: if group 7 already uses a name, checking
            // that name for group 5 returns true, while checking it for group 7 returns false.
            return CompetenceGroupDDal.Instance.GetAll().ToList().Any(n => n.CompetenceGroupDName == CompetenceGroupDName && n.CompetenceGroupDID != CompetenceGroupDID);
        }
        /// <summary>
        /// 查找访客权限ID是否已存在
        /// </summary>
        /// <param name="VisitorsPermID"></param>
        /// <param name="CompetenceGroupDID"></param>
        /// <returns></returns>
        public bool HasVisitorsPermID(int VisitorsPermID, int CompetenceGroupDID = 0)
        {
            // Same pattern as HasComGroupBy, applied to VisitorsPermID and excluding the row whose
            // ID is passed in.
            return CompetenceGroupDDal.Instance.GetAll().ToList().Any(n => n.VisitorsPermID == VisitorsPermID && n.CompetenceGroupDID != CompetenceGroupDID);
        }

        /// <summary>
        /// 获取权限组
        /// </summary>
        /// <returns></returns>
        public string GetCompetenceGroup()
        {
            // Serializes every row as stored, with no ordering or field projection, unlike
            // CompetenceGroupJson.
            string jsgGetCompetenceGroup = QuameNex.Common.JSONhelper.ToJson(QuameNex.Access684.Dal.CompetenceGroupDDal.Instance.GetAll());
            return jsgGetCompetenceGroup;
        }

        #region 添加权限组
        /// <summary>
        /// 添加权限组
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddGroup(CompetenceGroupDModel model)
        {
            // k stays 0 on every early return, so rejected requests report Data "0" and Success
            // false.
            int k = 0;
            string msg = "AddFailed";
            if (HasComGroupBy(model.CompetenceGroupDName))
            {
                msg = "权限组名称已存在";
                return new JsonMessage { Data = k.ToString(), Message = msg, Success = k > 0 }.ToString();
            }
            // The visitor permission ID must be unique only when the new group is a visitor group
            // (IsVisitors == 1).
            if (model.IsVisitors == 1 && HasVisitorsPermID(model.VisitorsPermID))
            {
                msg = "访客权限ID已存在";
                return new JsonMessage { Data = k.ToString(), Message = msg, Success = k > 0 }.ToString();
            }
            // InsertIdentityBy returns the new identity value, or a value of 0 or less when
            // nothing was inserted.
            k = CompetenceGroupDDal.Instance.InsertIdentityBy(model, "competencegroupdid");
            if (k > 0)
            {
                msg = "添加成功";
                LogBll<CompetenceGroupDModel> log = new LogBll<CompetenceGroupDModel>();
                // The new key is copied into the model before logging so the log entry records
                // which row was created.
                model.CompetenceGroupDID = k;
                log.AddLog(model, "添加权限组", "CompetenceGroupDID");
            }
            return new JsonMessage { Data = k.ToString(), Message = msg, Success = k > 0 }.ToString();
        }
        #endregion

        #region 修改权限组
        /// <summary>
        /// 修改权限组
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateGroup(CompetenceGroupDModel model)
        {
            int k = 0;
            string msg = "UpdateFailed";
            // Passing the group's own ID means keeping the current name is not reported as a
            // duplicate.
            if (HasComGroupBy(model.CompetenceGroupDName, model.CompetenceGroupDID))
            {
                msg = "权限组名称已存在";
                return new JsonMessage { Data = k.ToString(), Message = msg, Success = k > 0 }.ToString();
            }
            if (model.IsVisitors == 1 && HasVisitorsPermID(model.VisitorsPermID, model.CompetenceGroupDID))
            {
                msg = "访客权限ID已存在";
                return new JsonMessage { Data = k.ToString(), Message = msg, Success = k > 0 }.ToString();
            }
            // The stored row is read before the update so UpdateLog can compare the old values
            // with the new ones.
            var OldComGroupD = CompetenceGroupDDal.Instance.Get(model.CompetenceGroupDID.ToString(), "CompetenceGroupDID");
            // Updates the row whose competencegroupdid column matches the model's key.
            k = CompetenceGroupDDal.Instance.Update(model, "competencegroupdid", model.CompetenceGroupDID.ToString());
            if (k > 0)
            {
                msg = "UpdateSuccess";
                new LogBll<CompetenceGroupDModel>().UpdateLog(OldComGroupD, model, "CompetenceGroupDID");
            }
            return new JsonMessage { Data = k.ToString(), Message = msg, Success = k > 0 }.ToString();
        }
        #endregion

        #region 修改视图子权限组名称
        /// <summary>
        /// 修改视图子权限组名称
        /// </summary>
        /// <param name="id">主权限组ID</param>
        /// <param name="newName">新权限组名</param>
        public void UpdateViewGrouopName(int id, string newName)
        {
            // Doubles single quotes so the name can sit inside a SQL string literal; a null name
            // stays null.
            string safeName = newName == null ? null : newName.Replace("'", "''");
            // Renames the sub-groups linked to this main group through CompetenceListD to
            // "<newName>-<DeviceName>", but only those whose current name already ends in
            // "-<DeviceName>". Example: with newName "Office" and device "Door1", a sub-group
            // named "Old-Door1" becomes "Office-Door1".
            string sql = string.Format("UPDATE CompetenceGroup SET CompetenceGroupName=('{0}-'+D.DeviceName) FROM CompetenceListD CD \r\n" +
                "INNER JOIN CompetenceGroup CG ON CG.CompetenceGroupID=CD.CompetenceGroupID\r\n" +
                "INNER JOIN CompetenceGroupD GD ON GD.CompetenceGroupDID=CD.CompetenceGroupDID\r\n" +
                "INNER JOIN DeviceList D ON D.DeviceID=CD.DeviceID\r\n" +
                "WHERE CG.CompetenceGroupName LIKE '%-'+D.DeviceName AND GD.CompetenceGroupDID={1}", safeName, id);

            // Runs the statement directly on the shared database object instead of going through a
            // DAL class.
            DataBaseCom._db.ExecuteNonQuery(sql);
        }
        #endregion

        #region 删除权限组
        /// <summary>
        /// 删除权限组
        /// </summary>
        /// <param name="CompetenceGroupDID"></param>
        /// <returns></returns>
        public string DeleteGroup(int CompetenceGroupDID)
        {
            int k = 0;
            string msg = "DeleteFailed";
            // If Complete is not reached, because nothing was deleted or an exception was thrown,
            // disposing the scope rolls back the work done inside it.
            using (TransactionScope tran = new TransactionScope())
            {
                try
                {
                    //第一步：清除权限组到设备里权限数据
                    ClearGroupPermToDev(CompetenceGroupDID.ToString());

                    // The row is read before the delete so DeleteLog can record what was removed.
                    var OldComGroupD = CompetenceGroupDDal.Instance.Get(CompetenceGroupDID.ToString(), "CompetenceGroupDID");
                    k = CompetenceGroupDDal.Instance.Delete(CompetenceGroupDID, "competencegroupdid");
                    // Dependent rows are removed only when the main row was actually deleted.
                    if (k > 0)
                    {
                        //删除关联权限组
                        CompetenceGroupDDal.Instance.DeleteByGruopId(CompetenceGroupDID);
                        //删除权限组列表
                        CompetenceListDDal.Instance.DeleteCompetenceListDByDID(CompetenceGroupDID);
                        //删除关联人员权限
                        EmpCompetenceListDal.Instance.DeleteEmpCompetenceListBy(CompetenceGroupDID);

                        msg = "DeleteSuccess";
                        new LogBll<CompetenceGroupDModel>().DeleteLog(OldComGroupD, "CompetenceGroupDID");
                        // Only this call commits the deletes and the queued device tasks.
                        tran.Complete();
                    }

                }
                catch (Exception e)
                {
                    // The exception text is appended to the message. The scope is left without
                    // Complete, so its work is rolled back.
                    msg = "DeleteFailed" + e.Message;
                }
            }
            return new JsonMessage { Data = k.ToString(), Message = msg, Success = k > 0 }.ToString();
        }

        #endregion

        #region 查询访客权限ID
        /// <summary>
        /// 获取访客权限ID集合
        /// </summary>
        /// <returns></returns>
        public List<modStatus> GetPartVisitorsPermIDs()
        {
            // Candidate visitor permission IDs are 1 through 200 inclusive.
            List<int> list = new List<int>();
            //最小1， 最大200
            for (int i = 0; i < 200; i++)
            {
                list.Add(i + 1);
            }
            //已经存在的访客权限ID
            List<CompetenceGroupDModel> existsData = GetAllList();
            // Keeps only the IDs not used by any visitor group, with the number as both Code and
            // Name. Example: if visitor groups use 1 and 3, the list starts 2, 4, 5.
            List<modStatus> newList = list.Where(item => !existsData.Any(t => t.VisitorsPermID == item)).Select(item => new modStatus { Code = item.ToString(), Name = item.ToString() }).ToList();
            return newList;
        }
        /// <summary>
        /// 获取访客权限ID集合
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllVisitorsPermIDs()
        {
            // Returns all 200 IDs as strings, whether or not they are in use.
            List<string> list = new List<string>();
            //最小1， 最大200
            for (int i = 1; i <= 200; i++)
            {
                list.Add(i.ToString());
            }

            return list;
        }
        #endregion

        #region 访客权限组
        /// <summary>
        /// 获取访客权限组
        /// </summary>
        /// <returns></returns>
        public List<CompetenceGroupDModel> GetAllList()
        {
            // Passes the filter as a condition fragment that starts with AND, matching the other
            // GetWhere calls in this class.
            return CompetenceGroupDDal.Instance.GetWhere("" +
              " AND IsVisitors=1").ToList();
        }
        #endregion

        /// <summary>
        /// 根据名称查找权限组key值
        /// 不存在则保存权限组名
        /// </summary>
        /// <param name="competenceGroupDName"></param>
        /// <returns></returns>
        public int SaveOrFindKey(string competenceGroupDName)
        {
            // A null name throws before any lookup.
            string name = competenceGroupDName.Trim().TrimStart().TrimEnd();
            // Only hidden groups (IsHidden=1) are searched. If a visible group already has this
            // name, it is not matched and a hidden group with the same name is created.
            var comGroupD = CompetenceGroupDDal.Instance.GetWhere(string.Format(" AND IsHidden=1 AND CompetenceGroupDName='{0}'", name.Replace("'", "''"))).FirstOrDefault();
            if (comGroupD != null)
                return comGroupD.CompetenceGroupDID;

            // Auto-created groups are hidden, not visitor groups, and use visitor permission ID 0.
            CompetenceGroupDModel model = new CompetenceGroupDModel
            {
                CompetenceGroupDName = name,
                VisitorsPermID = 0,
                IsVisitors = 0,
                IsHidden = 1,
                Remark = "Auto Creating..."
            };
            // Returns the identity of the new row.
            return CompetenceGroupDDal.Instance.InsertIdentityBy(model, "competencegroupdid");
        }

        /// <summary>
        /// 查询是否被部门使用
        /// </summary>
        public bool IsUsedByDepartment(int groupID)
        {
            // Passes straight through to the DAL.
            return CompetenceGroupDDal.Instance.IsUsedByDepartment(groupID);
        }
        /// <summary>
        /// 查询权限组中包含的设备
        /// </summary>
        public DataTable GetAccessDevices(int groupID)
        {
            // Passes straight through to the DAL.
            return CompetenceGroupDDal.Instance.GetAccessDevices(groupID);
        }
        /// <summary>
        /// 权限组添加公共权限
        /// </summary>
        /// <param name="publicComps"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public int Add(List<CompetenceListAuthorityModel> publicComps, string groupName)
        {
            try
            {
                // The main CompetenceGroup row, the CompetenceGroupD row and the list rows commit
                // together, or not at all.
                using (TransactionScope ts = new TransactionScope())
                {
                    // 添加主类型至CompetenceGroup表
                    CompetenceGroupModel cg = new CompetenceGroupModel { CompetenceGroupName = groupName, CompetenceGroupCode = CompetenceGroupDal.Instance.GetMaxComGroupCode() + 1, Remark = "分配公共权限时自动创建" };
                    int cgid = CompetenceGroupDal.Instance.InsertIdentityBy(cg, "CompetenceGroupID");

                    int cgdid = CompetenceGroupDDal.Instance.InsertIdentityBy(new CompetenceGroupDModel { CompetenceGroupDName = groupName, Remark = "分配公共权限时自动创建" }, "CompetenceGroupDID");
                    // Returning inside the using block skips Complete, so the scope rolls back any
                    // insert that succeeded.
                    if (cgdid <= 0 || cgid <= 0)
                        return -1;
                    List<int> pubDevs = new List<int>();
                    foreach (var item in publicComps)
                    {
                        // Creates one CompetenceListD row per distinct device but one
                        // CompetenceList row per item. Example: items for devices 4, 4 and 7 give
                        // two CompetenceListD rows and three CompetenceList rows.
                        if (!pubDevs.Contains(item.DeviceID))
                        {
                            CompetenceListDDal.Instance.InsertIdentityBy(new CompetenceListDModel { CompetenceGroupID = cgid, CompetenceGroupDID = cgdid, DeviceID = item.DeviceID }, "CompetenceListDID");
                            pubDevs.Add(item.DeviceID);
                        }
                        var model = item.ToCompetenceListModel();
                        model.CompetenceGroupID = cgid;
                        CompetenceListDal.Instance.InsertIdentityBy(model, "CompetenceListID");
                    }
                    ts.Complete();
                    // Callers get the CompetenceGroupD key, not the CompetenceGroup key.
                    return cgdid;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as -1. The uncompleted scope is disposed by
                // then, so its work is rolled back.
                LogHelper.logger.Error(ex);
                return -1;
            }
        }

        /// <summary>
        /// 查询所有
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CompetenceGroupDModel> GetAll()
        {
            return CompetenceGroupDDal.Instance.GetAll();
        }
        /// <summary>
        /// 带条件查询
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public IEnumerable<CompetenceGroupDModel> GetWhere(string where)
        {
            // The where text is passed through as given, so callers must escape any values they
            // put into it.
            return CompetenceGroupDDal.Instance.GetWhere(where);
        }

        #region 设置权限组到设备里
        /// <summary>
        /// 设置权限组内容到指定的权限组（DImport）
        /// </summary>
        /// <param name="groupDId"></param>
        public void UpdateGroupPermToDev(string groupDId)
        {
            // A single task object is reused for every device. Its device fields and contents are
            // overwritten on each pass before it is inserted.
            var taskModel = new DeviceTaskModel();
            taskModel.TaskCommand = "SetCompetence";
            taskModel.TaskName = "设置权限组";
            taskModel.ActionType = true;
            taskModel.TaskStatus = 0;

            //获取指定权限组的权限列表
            var allper = DeviceCompetenceListDal.Instance.GetGroupPerm(groupDId);
            // A group with no permission rows produces no tasks.
            if (allper.Rows.Count == 0)
                return;
            //一个设备设置一次
            foreach (var item in allper.Select().ToList().GroupBy(r => r["DeviceID"].ToString()))
            {
                taskModel.DeviceSerialNumber = item.First()["DeviceSerialNumber"].ToString();
                taskModel.DeviceID = ConvertHelper.ToInt32(item.Key, 0);

                // Queues a delete for this device before the set task, passing the group ID as the
                // permission identifier.
                ClearGroupPermToDev(item.Key, taskModel.DeviceSerialNumber, groupDId);
                // Clone copies only the table schema; the device's rows are then copied in through
                // ItemArray.
                var temp = allper.Clone();
                item.ToList().ForEach(r => temp.Rows.Add(r.ItemArray));
                // The device columns are dropped so the payload carries only permission fields.
                temp.Columns.Remove("DeviceSerialNumber");
                temp.Columns.Remove("DeviceID");

                taskModel.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", temp);
                // The replacement runs over the whole JSON text, turning every "True" and "False"
                // into 1 and 0.
                taskModel.TaskContents = taskModel.TaskContents.Replace("True", "1").Replace("False", "0");
                // The task time is stored as local time in a fixed year-month-day text format.
                taskModel.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                DeviceTaskDal.Instance.InsertIdentityBy(taskModel, "taskid");
            }
        }
        /// <summary>
        /// 设置删除权限到设备（一个设备删除一次就行）
        /// </summary>
        /// <param name="devId"></param>
        /// <param name="sn"></param>
        /// <param name="permId"></param>
        public void ClearGroupPermToDev(string devId, string sn, string permId)
        {
            var taskModel = new DeviceTaskModel();
            taskModel.TaskCommand = "DelPermission";
            taskModel.TaskName = "删除权限组信息";
            taskModel.ActionType = true;
            taskModel.TaskStatus = 0;
            taskModel.DeviceSerialNumber = sn;
            taskModel.DeviceID = ConvertHelper.ToInt32(devId, 0);
            // Example: permId "12" produces {"TabCommand":[{"DelPermission":"12"}]}.
            taskModel.TaskContents = "{\"TabCommand\":[{\"DelPermission\":\"" + permId + "\"}]}";
            taskModel.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            DeviceTaskDal.Instance.InsertIdentityBy(taskModel, "taskid");
        }
        /// <summary>
        /// 设置删除权限到设备（一个设备删除一次就行）
        /// </summary>
        /// <param name="groupDId"></param>
        public void ClearGroupPermToDev(string groupDId)
        {
            // Does nothing when the group has no permission rows.
            var allper = DeviceCompetenceListDal.Instance.GetGroupPerm(groupDId);
            if (allper.Rows.Count == 0)
                return;
            //一个设备设置一次
            foreach (var item in allper.Select().ToList().GroupBy(r => r["DeviceID"].ToString()))
            {
                // The serial number and PermID come from the first row in each device's group of
                // rows.
                var sn = item.First()["DeviceSerialNumber"].ToString();
                var id = item.First()["PermID"].ToString();

                ClearGroupPermToDev(item.Key, sn, id);
            }
        }
        #endregion

        /// <summary>
        /// 获取权限组中所有门禁设备
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public DataTable GetFaceDevicesByGroupId(int groupId)
        {
            // Passes straight through to the DAL.
            return CompetenceGroupDDal.Instance.GetFaceDevicesByGroupId(groupId);
        }
    }
}
