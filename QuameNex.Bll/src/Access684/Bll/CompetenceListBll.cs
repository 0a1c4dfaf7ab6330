/*
 * Manages the list rows that bind a competence group to a door, passing work to the
 * CompetenceListDal singleton and returning JsonMessage strings to callers. Add and update first
 * check that the group and door pair is not already taken. Add, update and delete write an audit
 * entry through LogBll when the DAL reports success. Copy duplicates one group's rows into an
 * empty target group, and the read methods filter rows by group, door, category or object before
 * serializing them to JSON.
 */
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Bll;
using System;
using System.Linq;
namespace QuameNex.Access684.Bll
{
    public class CompetenceListBll
    {
        /// <summary>
        /// One shared instance from SingletonProvider. The class has no fields, so each method
        /// depends only on its arguments and the DAL.
        /// </summary>
        public static CompetenceListBll Instance { get { return SingletonProvider<CompetenceListBll>.Instance; } }
        /// <summary>
        /// Add, Update and Delete pass straight to the DAL and return its int result, with no
        /// duplicate check and no log entry, unlike the Competence-named methods below.
        /// </summary>
        public int Add(CompetenceListModel model)
        {
            return CompetenceListDal.Instance.Insert(model);
        }
        public int Update(CompetenceListModel model)
        {
            return CompetenceListDal.Instance.Update(model);
        }
        public int Delete(int keyid)
        {
            return CompetenceListDal.Instance.Delete(keyid);
        }

        /// <summary>
        /// 添加权限
        /// </summary>
        /// <param model="model"></param>
        /// <param DoorNos="部门/门数组"></param>
        /// <returns></returns>
        public string AddCompetenceList(CompetenceListModel model, string DoorNos)
        {
            int result = 0;
            string message = "AddFailed";
            try
            {
                // DoorNos is a comma-separated list, so "1,3,3" becomes [1,3,3]. Each piece is
                // converted with GetInt.
                int[] arrDoorNo = DoorNos.Split(',').Select(n => n.GetInt()).ToArray();
                for (int j = 0; j < arrDoorNo.Length; j++)
                {
                    // Array.IndexOf gives the first position of a value, so a result smaller than
                    // j means the door already appeared earlier in the list. For "1,3,3", at j=2
                    // IndexOf finds 3 at position 1, which is less than 2, so the method returns
                    // the message for door 3 with Data "0".
                    if (Array.IndexOf(arrDoorNo, arrDoorNo[j]) < j || CompetenceListDal.Instance.CountWhere(new { CompetenceGroupID = model.CompetenceGroupID, ValidDoorNo = arrDoorNo[j] }) > 0)
                    {
                        return new JsonMessage() { Success = false, Data = "0", Message = "该权限组中存在 [门" + arrDoorNo[j] + "] 的权限。" }.ToString();
                    }
                }
                // The same model object is reused for every door. ValidDoorNo and CompetenceListID
                // are overwritten on each pass, so after the loop the model holds the last door's
                // values.
                for (int i = 0; i < arrDoorNo.Length; i++)
                {
                    model.ValidDoorNo = arrDoorNo[i];
                    // Group and door together must be unique. All doors are checked before any
                    // insert, so a door already present stops the add before anything is written.
                    if (CompetenceListDal.Instance.CountWhere(new { CompetenceGroupID = model.CompetenceGroupID, ValidDoorNo = model.ValidDoorNo }) <= 0)
                    {
                        // InsertIdentityBy returns the new identity, and any value above 0 counts
                        // as success. That value becomes the row's CompetenceListID below.
                        result = CompetenceListDal.Instance.InsertIdentityBy(model, "competencelistid");
                        if (result > 0)
                        {
                            message = "AddSuccess";
                            LogBll<CompetenceListModel> logBll = new LogBll<CompetenceListModel>();
                            // The id is set before logging so the log entry carries the key of the
                            // row just inserted.
                            model.CompetenceListID = result;
                            logBll.AddLog(model, "添加权限组列表");
                        }
                        else
                        {
                            message = "AddFailed";
                            // The loop stops at the first failed insert. Rows inserted in earlier
                            // passes stay written.
                            break;
                        }
                    }
                    else
                    {
                        message = "该权限组中存在 [门" + arrDoorNo[i] + "] 的权限。";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text replaces the message, while result keeps whatever value it
                // last held.
                message = ex.Message;
            }
            // Success and Data come from the last insert only. A duplicate is reported before
            // any insert, with Success false.
            return new JsonMessage() { Success = result > 0, Data = result.ToString(), Message = message }.ToString();
        }
        /// <summary>
        /// 根据权限组ID返回，利用该权限组进行时间表查询设置
        /// 添加/修改权限组的时候，已经限制不允许相同门进权限
        /// </summary>
        /// <param 权限组ID="CompetenceGroupID"></param>
        /// <param 门号="ValidDoorNo"></param>
        /// <returns></returns>
        public bool HasCompetenceListBy(int CompetenceGroupID, int ValidDoorNo, int CompetenceListID = 0)
        {
            // Reads every row and filters in memory. CompetenceListID excludes one row from the
            // match; the default 0 excludes none. Example: for group 5, door 2 and row 17, another
            // row 20 with group 5 and door 2 gives true, but if row 17 is the only match the
            // result is false.
            return CompetenceListDal.Instance.GetAll().ToList().Any(n => { return n.CompetenceGroupID == CompetenceGroupID && n.ValidDoorNo == ValidDoorNo && n.CompetenceListID != CompetenceListID; });
        }
        /// <summary>
        /// 修改门禁权限
        /// </summary>
        /// <param model="model"></param>
        /// <returns></returns>
        public string UpdateCompetenceList(CompetenceListModel model)
        {
            int result = 0;
            string message = "UpdateFailed";
            // Passing the row's own id keeps the row being edited from counting as its own
            // duplicate.
            if (HasCompetenceListBy(model.CompetenceGroupID, model.ValidDoorNo, model.CompetenceListID))
            {
                message = "该权限组中存在 [门" + model.ValidDoorNo + "] 的权限。";
            }
            else
            {
                // The stored row is read before the update, so UpdateLog can compare the before
                // and after values.
                CompetenceListModel modelOld = CompetenceListDal.Instance.Get(model.CompetenceListID.ToString(), "CompetenceListID");
                result = CompetenceListDal.Instance.Update(model, "competencelistid", model.CompetenceListID.ToString());

                if (result > 0)
                {
                    message = "UpdateSuccess";
                    LogBll<CompetenceListModel> logBll = new LogBll<CompetenceListModel>();
                    // These field names are passed to IgnoreFields before UpdateLog is called with
                    // the old and new models.
                    logBll.IgnoreFields("CompetenceListID", "CompetenceGroupID", "VerifyMode", "VerifyPasswd", "ValidDoorNo", "WeekID", "HolidayID", "GroupID", "SameGroup", "RemoteConfirmNetwork", "RemoteConfirmSms", "GroupMethod1", "GroupMethod2", "GroupMethod3");
                    logBll.UpdateLog(modelOld, model, "CompetenceListID");        // 同时记录操作日志
                }
            }
            return new JsonMessage() { Success = result > 0, Data = result.ToString(), Message = message }.ToString();
        }
        /// <summary>
        /// 删除权限
        /// </summary>
        /// <param 权限列表ID="CompetenceListID"></param>
        /// <returns></returns>
        public string DeleteCompetenceList(int CompetenceListID)
        {
            string message = "DeleteFailed";
            // The row is read before it is deleted, because it can no longer be fetched
            // afterwards. This snapshot is what DeleteLog records.
            CompetenceListModel oldModel = CompetenceListDal.Instance.Get(CompetenceListID.ToString(), "CompetenceListID");
            int result = CompetenceListDal.Instance.Delete(CompetenceListID, "competencelistid");
            if (result > 0)
            {
                message = "DeleteSuccess";
                //--记录操作日志
                LogBll<CompetenceListModel> logBll = new LogBll<CompetenceListModel>();
                logBll.DeleteLog(oldModel, "CompetenceListID");
            }
            return new JsonMessage() { Success = result > 0, Data = result.ToString(), Message = message }.ToString();
        }
        /// <summary>
        /// 复制权限组
        /// </summary>
        /// <param name="CompetenceGroupID"></param>
        /// <param name="CompetenceGroupID_Copy"></param>
        /// <returns></returns>
        public string CopyCompetenceList(int CompetenceGroupID, int CompetenceGroupID_Copy)
        {
            int result = 0;
            string message = "Copy Falied";

            // Copying is allowed only into a group that has no rows yet, so the target cannot
            // already hold any of the copied doors.
            if (CompetenceListDal.Instance.CountWhere(new { CompetenceGroupID = CompetenceGroupID_Copy }) > 0)
            {
                message = "目标权限组已存在权限列表，不允许复制。";
            }
            else
            {
                // Each source row becomes a new model with the group set to the target.
                // CompetenceListID is not assigned, so the insert gives each copy a fresh
                // identity.
                foreach (System.Data.DataRow row in CompetenceListDal.Instance.GetCompetenceListBy(CompetenceGroupID).Rows)
                {
                    CompetenceListModel item = new CompetenceListModel();
                    item.CompetenceGroupID = CompetenceGroupID_Copy;
                    item.VerifyMode = Convert.ToInt32(row["VerifyMode"]);
                    item.VerifyPasswd = Convert.ToInt32(row["VerifyPasswd"]);
                    item.ValidDoorNo = Convert.ToInt32(row["ValidDoorNo"]);
                    item.WeekID = Convert.ToInt32(row["WeekID"]);
                    item.HolidayID = Convert.ToInt32(row["HolidayID"]);
                    item.GroupID = Convert.ToInt32(row["GroupID"]);
                    // A stored 1 becomes true and any other value becomes false. The same applies
                    // to the two RemoteConfirm flags.
                    item.SameGroup = Convert.ToInt32(row["SameGroup"]) == 1 ? true : false;
                    item.RemoteConfirmNetwork = Convert.ToInt32(row["RemoteConfirmNetwork"]) == 1 ? true : false;
                    item.RemoteConfirmSms = Convert.ToInt32(row["RemoteConfirmSms"]) == 1 ? true : false;
                    item.GroupMethod1 = Convert.ToInt32(row["GroupMethod1"]);
                    item.GroupMethod2 = Convert.ToInt32(row["GroupMethod2"]);
                    item.GroupMethod3 = Convert.ToInt32(row["GroupMethod3"]);
                    item.PermChild1 = row["PermChild1"].ToString();
                    item.PermChild2 = row["PermChild2"].ToString();
                    item.PermChild3 = row["PermChild3"].ToString();
                    item.PermChild4 = row["PermChild4"].ToString();
                    item.PermChild5 = row["PermChild5"].ToString();
                    item.PermChild6 = row["PermChild6"].ToString();
                    // This column goes through ConvertHelper with a fallback of 0, instead of
                    // Convert.ToInt32 as used for the other integer columns.
                    item.OfflineOpenModeEnable = ConvertHelper.ToInt32(row["OfflineOpenModeEnable"], 0);
                    item.GroupMethodOffDuty = row["GroupMethodOffDuty"].ToString();
                    result = CompetenceListDal.Instance.InsertIdentityBy(item, "competencelistid");
                }
                // result holds only the last insert's id. An empty source group leaves it at 0, so
                // the reply has Success false and the "Copy Falied" message.
                if (result > 0)
                {
                    message = "Copy Success!";
                }
            }
            return new JsonMessage() { Success = result > 0, Data = result.ToString(), Message = message }.ToString();
        }
        /// <summary>
        /// 返回json array字符串
        /// </summary>
        /// <param groupId="ObjGroupId"></param>
        /// <returns></returns>
        public string GetList(int groupId)
        {
            // Returns a bare JSON array of the group's rows, not wrapped in a JsonMessage.
            var query = CompetenceListDal.Instance.GetWhere(new { CompetenceGroupID = groupId }).ToList();
            string data = QuameNex.Common.JSONhelper.ListToJson<QuameNex.Access684.Model.CompetenceListModel>(query);
            return data;
        }
        /// <summary>
        /// 取出权限组中存在 门进 的权限列表
        /// </summary>
        /// <returns></returns>
        public string GetCompetenceEntity(int CompetenceGroupID, int ValidDoorNo)
        {
            var query = CompetenceListDal.Instance.GetWhere(new { CompetenceGroupID = CompetenceGroupID });
            if (query.Count() > 0)
            {
                // Only rows with Category 0 and ObjectID 0 match, and the first of several matches
                // is taken.
                CompetenceListModel model = query.FirstOrDefault(t => { return t.ValidDoorNo == ValidDoorNo && t.Category == 0 && t.ObjectID == 0; });
                if (model != null)
                {
                    return new JsonMessage()
                    {
                        Data = JSONhelper.ToJson(model),
                        Message = "Success",
                        Success = true
                    }.ToString();
                }
            }
            // Reached when the group has no rows or none match the door, category and object
            // filter. Data is null in this case.
            return new JsonMessage()
            {
                Data = null,
                Message = "Fails",
                Success = false
            }.ToString();
        }

        /// <summary>
        /// 返回一个json格式的列表
        /// {"Message":"成功","Data":[{"value":"2001-0"},{"value":"2002-0"},{"value":"2002-1"},{"value":"2002-3"}],"Success":true,"Other":null}
        /// 权限历史记录中，30001部门管理，2001对应的是门进，2002对应的是门出，2004和2005对应的是发卡模块的部门验证和门验证。
        ///1001时间表模块的设置。
        ///3004对应的是互锁输入，3005 对应的是门磁，3006 对应的是出门按钮，3007 对应的是出门开锁，3008 对应的是互锁输出，3009 对应的是门铃，3010 对应的是火警输出。
        ///3002对应的是用户管理模块部分的部门验证
        ///6001对应的消费机管理中的门。
        /// 输出上面这种格式的json，方便前台webapi进行调用
        /// 表示该记录的是2001中001门的权限刷卡时间段
        /// </summary>
        /// <param 模块="category"></param>
        /// <param keyid="id"></param>
        /// <returns></returns>
        /// eg:门进权限刷卡时间段
        public string GetCompetenceListHistory(int category, string empId)
        {
            // Rows are filtered by category and ObjectID equal to empId. Each row becomes an
            // object holding DeviceID and ValidDoorNo joined by a dash, so DeviceID 2001 and door
            // 0 give "2001-0", as in the summary's example.
            var query=  CompetenceListDal.Instance.GetWhere(new { category = category, ObjectID = empId }).AsQueryable()
                 .Select(item =>
                new
                {
                    value = item.DeviceID + "-" + item.ValidDoorNo
                });
            // Message is left unset. Success is true when at least one row matched, and Count
            // enumerates the query a second time after ToJson.
            return new JsonMessage 
                { 
                    Data = JSONhelper.ToJson(query), 
                    Success = query.Count() > 0
                }.ToString();
        }
    }
}
