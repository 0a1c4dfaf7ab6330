/*
 * Business logic for departments: it wraps DepartmentDal for create, read, update and delete,
 * checks that department numbers and names are unique, and serializes department trees to JSON.
 * EditDepartment validates and updates the row, then copies a new name onto Employee rows. When
 * the department's permission settings change, it starts a background thread. On that thread
 * SynchronizeDepPerm picks PermAdd, PermDelete or PermChanged by comparing the old and new
 * CompetenceGroupDID. PermType 1 works on the CompetenceListAuthority tables and any other value
 * on EmpCompetenceList. DeleteDepartment refuses departments that have children or employees, and
 * removes ADOUMapping rows in the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Model;
using QuameNex.Dal;
using QuameNex.Common;
using QuameNex.Common.Provider;
using System.Data;
using System.Transactions;
using QuameNex.Access684.Model;
using QuameNex.Access684.Bll;
using QuameNex.Bll.Access684;

namespace QuameNex.Bll
{
	public class DepartmentBll
	{
		public static DepartmentBll Instance
		{
			get { return SingletonProvider<DepartmentBll>.Instance; }
		}
        
        /// <summary>
        /// 生成新部门编号
        /// </summary>
        /// <returns></returns>
        public string GetNewDptNo()
        {
            return DepartmentDal.Instance.GetNewDptNo();
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Add(DepartmentModel model)
        {
            return DepartmentDal.Instance.Insert(model);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Update(DepartmentModel model)
        {
            return DepartmentDal.Instance.Update(model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="keyid"></param>
        /// <returns></returns>
        public int Delete(int keyid)
        {
            return DepartmentDal.Instance.Delete(keyid);
        }
	
        /// <summary>
        /// 获取部门子树
        /// </summary>
        /// <param name="parentid"></param>
        /// <returns></returns>
        IEnumerable<object> GetDepartmentTreeNodes(int parentid = 0)
        {
            // Builds the tree recursively: each node's children is the result for that node's own
            // DptID, ordered by DptID. Each department therefore triggers one GetChildren call
            // while the serializer enumerates the result, and the recursion ends where GetChildren
            // yields nothing.
            return from n in DepartmentDal.Instance.GetChildren(parentid).OrderBy(n => n.DptID)
                   select new { id = n.DptID, text = n.DptName, children = GetDepartmentTreeNodes(n.DptID) };
        }
        /// <summary>
        /// 获取部门Json
        /// </summary>
        /// <returns></returns>
        public string GetDepartmentTreeJson()
        {
            // Starts from the default parent id 0 and serializes the whole recursive tree in one
            // call.
            return JSONhelper.ToJson(GetDepartmentTreeNodes());
        }

        /// <summary>
        /// 获取部门Json
        /// </summary>
        /// <returns></returns>
        public string GetDepartmentTreegridData()
        {
            // Unlike GetDepartmentTreeJson, this serializes the DAL models for parent 0 directly,
            // without building the id/text/children shape.
            return JSONhelper.ToJson(DepartmentDal.Instance.GetChildren(0));  
        }

        /// <summary>
        /// 是否已部门名称存在
        /// </summary>
        /// <param name="departmentName"></param>
        /// <param name="depid"></param>
        /// <returns></returns>
        public bool HasDepartmentBy(string departmentName, int depid = 0)
        {
            // The filter is built by concatenation, with single quotes doubled, so O'Neil becomes
            // O''Neil; a null name is searched as an empty string. Only the first matching row is
            // examined.
            var depModel = DepartmentDal.Instance.GetWhere(" AND DptName='" + (departmentName ?? string.Empty).Replace("'", "''") + "'").FirstOrDefault();
            // depid excludes the department being edited: a match counts only if it belongs to
            // another department. With the default 0, any match whose DptID isn't 0 counts.
            if (depModel == null)
                return false;
            else if (depModel.DptID != depid)
                return true;
            return false;
        }

        /// <summary>
        /// 是否已部门编码存在
        /// </summary>
        /// <param name="dptno"></param>
        /// <param name="depid"></param>
        /// <returns></returns>
        public bool HasDepartmentByNo(string dptno, int depid = 0)
        {
            // Loads every department into memory and compares numbers with ordinal, case-sensitive
            // string equality. For example, editing department 5 without changing its number skips
            // its own row and returns false.
            return DepartmentDal.Instance.GetAll().ToList().Any(n => n.DptNo == dptno && n.DptID != depid);
        }
		
        /// <summary>
        /// 新部门新增
        /// </summary>
        /// <param name="dep"></param>
        /// <returns></returns>
        public bool AddNewDepartment(DepartmentModel dep, out string msg)
        {
            // msg is overwritten on every outcome except a failed insert, which returns false with
            // this default.
            msg = "AddFailed";

            // The number is checked before the name, so when both clash only the number message is
            // returned.
            if (HasDepartmentByNo(dep.DptNo, 0))
            {
                msg = "部门编码已存在！";
                return false;
            }
            if (HasDepartmentBy(dep.DptName, 0))
            {
                msg = "部门名称已存在！";
                return false;
            }
            // A positive return from the identity insert counts as success, and only then is the
            // operation logged.
            if (DepartmentDal.Instance.InsertIdentityBy(dep, "dptid") > 0)
            {
                msg = "AddSuccess";
                OperateLogBll.Log("添加部门", dep.DptName, OperationType.Add);
            }
            else return false;

            return true;
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="dep"></param>
        /// <returns></returns>
        public bool EditDepartment(DepartmentModel dep, System.Net.Sockets.Socket faceclient, FTP ftp, out string msg)
        {
            msg = "UpdateFailed";

            if (HasDepartmentByNo(dep.DptNo, dep.DptID))
            {
                msg = "部门编码已存在！";
                return false;
            }
            if (HasDepartmentBy(dep.DptName, dep.DptID))
            {
                msg = "部门名称已存在！";
                return false;
            }
            // Reads the stored row before the update so its permission fields can be compared with
            // the new values afterwards; this goes through GetAll, which scans every department.
            var oldMod = Instance.GetAll().FirstOrDefault(x => x.DptID == dep.DptID);
            if (DepartmentDal.Instance.Update(dep, "dptid", dep.DptID.ToString()) > 0)
            {
                msg = "UpdateSuccess";
                OperateLogBll.Log("修改部门", dep.DptName, OperationType.Update);

                // Employee rows hold their own copy of the department name, so a rename rewrites
                // DptName for every employee with this DptID. This runs after the department
                // update and outside any transaction.
                string sql = string.Format("UPDATE Employee SET DptName='{0}' WHERE DptID={1}", (dep.DptName ?? string.Empty).Replace("'", "''"), dep.DptID);
                DataBaseCom._db.ExecuteNonQuery(sql);
                // Resync runs only when the old and new group ids sum to a positive value (old 0
                // and new 0 skips; old 0 and new 3 gives 3 and proceeds) and the type, group or
                // period changed.
                if (oldMod.CompetenceGroupDID + dep.CompetenceGroupDID > 0 && 
                    (oldMod.PermType != dep.PermType || oldMod.CompetenceGroupDID != dep.CompetenceGroupDID || oldMod.PermPeriod != dep.PermPeriod))
                {
                    // SynchronizeDepPerm unpacks this array by position 0 to 3, so the order must
                    // match there.
                    object[] para = new object[] { dep, oldMod, faceclient, ftp };
                    // As a background thread it doesn't keep the process alive. EditDepartment
                    // returns true before the sync ends, and sync failures are only logged, never
                    // reported through msg.
                    System.Threading.Thread th = new System.Threading.Thread(this.SynchronizeDepPerm) { IsBackground = true };
                    th.Start(para);
                }
            }
            else return false;

            return true;
        }

        /// <summary>
        /// Thread entry point. A group id going from 0 to non-zero means add, non-zero to 0 means
        /// delete, and anything else goes to PermChanged. Every exception is caught and logged,
        /// because an unhandled exception on a thread ends a .NET process.
        /// </summary>
        void SynchronizeDepPerm(object para)
        {
            try
            {
                object[] ret = (object[])para;
                DepartmentModel newMod = ret[0] as DepartmentModel;
                DepartmentModel oldMod = ret[1] as DepartmentModel;
                System.Net.Sockets.Socket faceclient = ret[2] as System.Net.Sockets.Socket;
                FTP ftp = ret[3] as FTP;

                if (oldMod.CompetenceGroupDID == 0 && newMod.CompetenceGroupDID > 0)
                {
                    PermAdd(newMod, faceclient, ftp);
                }
                else if (oldMod.CompetenceGroupDID > 0 && newMod.CompetenceGroupDID == 0)
                {
                    PermDelete(oldMod, faceclient, ftp);
                }
                else
                {
                    PermChanged(newMod, oldMod, faceclient, ftp);
                }
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
        }

     
        void PermAdd(DepartmentModel newMod, System.Net.Sockets.Socket faceclient, FTP ftp)
        {
            // Only employees of the department with a non-empty CardID are included. empIds keeps
            // the order of emps, and the batching loop below depends on that.
            var emps = EmployeeBll.Instance.GetForSelect(string.Format(" AND DptID={0} AND CardID IS NOT NULL AND CardID!=''", newMod.DptID)).ToList();
            var empIds = emps.Select(x => x.EmpID.ToString()).ToList();
            // PermType 1 inserts one CompetenceListAuthorityEmployee row per employee not yet
            // recorded for the department, then one right row per new row linking it to the group,
            // then triggers the download.
            if (newMod.PermType == 1)
            {
                var oldCa = CompetenceListAuthorityEmployeeBll.Instance.GetByDepartmentId(newMod.DptID);
                List<CompetenceListAuthorityRightModel> addCars = new List<CompetenceListAuthorityRightModel>();
                // A single model instance is reused for every employee: only EmployeeId and CardNo
                // change inside the loop, and each InsertIdentityBy call writes its current
                // values.
                var carModel = new CompetenceListAuthorityEmployeeModel();
                carModel.IsDownload = 1;
                carModel.CreateBy = LoginUtil._user.KeyId;
                carModel.CreateDate = DateTime.Now;
                // A validity window is set only when PermPeriod is non-empty; it starts now and
                // ends at the department's period.
                if (!string.IsNullOrEmpty(newMod.PermPeriod))
                {
                    carModel.ValidPeriodEnd = newMod.PermPeriod;
                    carModel.ValidPeriodStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                
                Dictionary<int,string> dicEmployee = new Dictionary<int,string>();
                foreach (var emp in emps)
                {
                    carModel.EmployeeId = ConvertHelper.ToInt32(emp.EmpID, 0);
                    // Card numbers are left-padded with zeros to 11 characters, so "12345" becomes
                    // "00000012345"; longer values are kept as they are.
                    carModel.CardNo = emp.CardID.PadLeft(11, '0');
                    // Employees that already have a row for this department are skipped, so a
                    // repeated add creates no duplicates. The dictionary maps each new row id to
                    // its padded card number.
                    if (!oldCa.Exists(x=>x.EmployeeId == emp.EmpID))
                    {
                        var id = CompetenceListAuthorityEmployeeDal.Instance.InsertIdentityBy(carModel, "id");
                        if (id > 0)
                            dicEmployee.Add(id, carModel.CardNo);
                    }
                }
                foreach (var item in dicEmployee)
                {
                    // The key string joins the padded card number and the new row id, for example
                    // "00000012345-17".
                    int permId = QuameNex.Access684.Bll.CompetenceGroupDBll.Instance.SaveOrFindKey(item.Value + "-" + item.Key);//权限主表
                    CompetenceListAuthorityRightModel addCar = new CompetenceListAuthorityRightModel();
                    addCar.Id = System.Guid.NewGuid().ToString("N");
                    addCar.PermID = permId;
                    addCar.EmployeeRightId = item.Key;
                    addCar.CompetenceListAuthorityGroupId = newMod.CompetenceGroupDID;
                    addCars.Add(addCar);
                }
                // The batch insert is skipped when nothing new was created. The download below
                // still runs, and then gets an empty id list.
                if (addCars.Count > 0)
                    CompetenceListAuthorityRightDal.Instance.BatchAdd(addCars);
                string ids = string.Join(",", dicEmployee.Select(t => t.Key).ToArray());
                CompetenceListAuthorityGroupBll.Instance.DownloadPermissonCommon(ids, 0);
            }
            else
            {
				// For any other PermType, permissions go through EmpCompetenceList with the group,
				// validity window and download flag shared by all batches.
				EmpCompetenceListModel emcom = new EmpCompetenceListModel();
                emcom.CompetenceGroupDID = newMod.CompetenceGroupDID;
                emcom.IsDownload = true;
				if (!string.IsNullOrEmpty(newMod.PermPeriod))
                {
                    emcom.ValidPeriodEnd = newMod.PermPeriod;
                    emcom.ValidPeriodStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                List<string> tempids = new List<string>();
                List<string> cardids = new List<string>();
                for (var i = 0; i < empIds.Count; i++)
                {
                    tempids.Add(empIds[i]);
                    cardids.Add(emps[i].CardID);
                    // Employees are sent in batches of 49, and the last partial batch is flushed
                    // at the end: 120 employees give calls of 49, 49 and 22. The index i addresses
                    // empIds and emps together, which keeps the id and card lists aligned.
                    if (tempids.Count == 49 || i == empIds.Count - 1)
                    {
                        string str_empIDs = string.Join(",", tempids);
                        string str_cardids = string.Join(",", cardids);
                        QuameNex.Access684.Bll.EmpCompetenceListBll.Instance.AddCompetenceList(emcom, str_empIDs, str_cardids, 1, "");
                        tempids.Clear();
                        cardids.Clear();
                    }
                }

            }
            // The face download is queued on the thread pool after permissions are written and
            // isn't awaited. It uses all selected employees, including those already present in
            // the PermType 1 path, and errors are only logged.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    FaceTaskBll.DownLoadFaceBatchByFaceIPs(string.Empty, faceclient, ftp, -1, empIds);
                }
                catch (Exception ex)
                {
                    LogHelper.logger.Error(ex);
                }
            });
        }
        /// <summary>
        /// Removes the department's permissions using the old settings, in batches of 199 ids; an
        /// empty id list means no work is done.
        /// </summary>
        void PermDelete(DepartmentModel oldMod, System.Net.Sockets.Socket faceclient, FTP ftp)
        {
            if (oldMod.PermType == 1)
            {
                List<int> lists = CompetenceListAuthorityEmployeeBll.Instance.GetIdsByDepartmentId(oldMod.DptID);
                // The old group is looked up only for its Name, which the right-row delete needs.
                var group = CompetenceListAuthorityGroupBll.Instance.GetAll().FirstOrDefault(x => x.Id == oldMod.CompetenceGroupDID);
                List<string> empCompetenceIDs = new List<string>();
                for (var i = 0; i < lists.Count; i++)
                {
                    empCompetenceIDs.Add(lists[i].ToString());
                    // The batch is flushed at 199 ids or at the last id: 450 ids give batches of
                    // 199, 199 and 52.
                    if (empCompetenceIDs.Count == 199 || i == lists.Count - 1)
                    {
                        var empIds = string.Join(",", empCompetenceIDs);
                        // The face deletion for each batch finishes before the database and
                        // device deletes go ahead, so a later face download cannot overtake it.
                        try
                        {
                            FaceTaskBll.DeleteFaceByEmpPublicCompetence(empIds, faceclient, ftp);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.logger.Error(ex);
                        }
                        // Device entries are removed for the old group, then the right rows
                        // matching these ids and the group name.
                        QuameNex.Access684.Bll.CompetenceListAuthorityBll.Instance.DeleteDeviceCom(empIds, oldMod.CompetenceGroupDID.ToString());
                        CompetenceListAuthorityRightDal.Instance.Delete(empIds, group.Name);
                        empCompetenceIDs.Clear();
                    }
                }
            }
            else
            {
                // For any other type, the ids come from EmpCompetenceList and use the same 199-id
                // batching.
                List<int> lists = QuameNex.Access684.Bll.EmpCompetenceListBll.Instance.GetIdsByDepartmentId(oldMod.DptID);
                List<string> empCompetenceIDs = new List<string>();
                for (var i = 0; i < lists.Count; i++)
                {
                    empCompetenceIDs.Add(lists[i].ToString());
                    if (empCompetenceIDs.Count == 199 || i == lists.Count - 1)
                    {
                        var empIds = string.Join(",", empCompetenceIDs);
                        try
                        {
                            // A failed face deletion is logged and the batch still goes on to
                            // remove its permission records.
                            FaceTaskBll.DeleteFaceByEmpCompetence(empIds, faceclient, ftp);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.logger.Error(ex);
                        }
                        QuameNex.Access684.Bll.EmpCompetenceListBll.Instance.DeleteEmpCompetenceList(empIds);
                        empCompetenceIDs.Clear();
                    }
                }
            }
        }
        /// <summary>
        /// A change of type or group leads to a full delete with the old settings and an add with
        /// the new ones. A change of period alone rewrites the end dates in place and re-downloads.
        /// </summary>
        void PermChanged(DepartmentModel newMod, DepartmentModel oldMod, System.Net.Sockets.Socket faceclient, FTP ftp)
        {
            bool isy = false;
            bool isc = oldMod.PermType != newMod.PermType 
                || oldMod.CompetenceGroupDID != newMod.CompetenceGroupDID;
            isy = oldMod.PermPeriod != newMod.PermPeriod;
            if (isc)
            {
                // Both steps look up rows by the same department id, so the old rows are removed
                // before the new ones exist.
                PermDelete(oldMod, faceclient, ftp);
                PermAdd(newMod, faceclient, ftp);
            }
            else if (isy)
            {
                // Both statements run in one batch and update ValidPeriodEnd in both tables for
                // every employee of the department, whatever the PermType. Quotes are doubled, and
                // a null period is written as an empty string.
                string sql = string.Format(
                @"UPDATE EmpCompetenceList SET ValidPeriodEnd='{0}' FROM 
EmpCompetenceList EC INNER JOIN Employee E ON EC.EmployeeID=E.EmpID WHERE E.DptID={1};
UPDATE CompetenceListAuthorityEmployee SET ValidPeriodEnd='{2}' FROM 
CompetenceListAuthorityEmployee EC INNER JOIN Employee E ON EC.EmployeeID=E.EmpID WHERE E.DptID={3}",
                (newMod.PermPeriod ?? string.Empty).Replace("'", "''"), newMod.DptID, (newMod.PermPeriod ?? string.Empty).Replace("'", "''"), newMod.DptID);
                DataBaseCom._db.ExecuteNonQuery(sql);
                // After the dates change, the existing records are pushed again through the path
                // that matches the current type.
                if (newMod.PermType == 1)
                {
                    List<int> empIds = CompetenceListAuthorityEmployeeBll.Instance.GetIdsByDepartmentId(newMod.DptID);
                    QuameNex.Access684.Bll.CompetenceListAuthorityBll.Instance.SetEmpCom(newMod.CompetenceGroupDID.ToString(), empIds);
                }
                else
                {
                    List<int> empCompetenceIDs = QuameNex.Access684.Bll.EmpCompetenceListBll.Instance.GetIdsByDepartmentId(newMod.DptID);
                    QuameNex.Access684.Bll.EmpCompetenceListBll.Instance.DownloadEmpComps(empCompetenceIDs);
                }
                // Unlike PermAdd, this face download includes every employee of the department,
                // whether or not they have a card.
                var empIds2 = EmployeeBll.Instance.GetForSelect(string.Format(" AND DptID={0}", newMod.DptID)).Select(x => x.EmpID.ToString()).ToList();
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        FaceTaskBll.DownLoadFaceBatchByFaceIPs(string.Empty, faceclient, ftp, -1, empIds2);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.logger.Error(ex);
                    }
                });
            }
        }
        /// <summary>
        /// 删除部门
        /// </summary>
        /// <param name="depid"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool DeleteDepartment(int depid, out string msg)
        {
            msg = "DeleteFailed";
            try
            {
                // Both guards run before anything is deleted: a department with children or
                // employees is refused with a message.
                if (DepartmentDal.Instance.GetChildren(depid).Any())
                {
                    msg = "有下级部门数据，不能删除。";
                    return false;
                }
                if (EmployeeDal.Instance.CountWhere(new { DptID = depid}) > 0)
                {
                    msg = "有人员数据，不能删除。";
                    return false;
                }
                int ret = 0;
                // The department row and its ADOUMapping rows are deleted together. Complete runs
                // only if both statements succeed; an exception rolls back, is logged, and the
                // method returns false.
                using (var ts = new TransactionScope())
                {
                    ret = DepartmentDal.Instance.Delete(depid, "DptID");

                    string sql = string.Format("DELETE ADOUMapping WHERE DepartmentID={0}", depid);
                    DataBaseCom._db.ExecuteNonQuery(sql);
                    ts.Complete();
                }
                // If no department row matched, the method returns false with the default message,
                // although the committed mapping delete has already run.
                if (ret > 0)
                {
                    msg = "DeleteSuccess";
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(string.Format("删除部门{0}失败", depid), ex);
            }
            return false;
        }
        /// <summary>
        /// 编辑部门，根据部门名称获取部门编号和ID
        /// </summary>
        /// <param name="DptName"></param>
        /// <returns></returns>
        public DataTable GetDptBy(string DptName)
        {
            // Uses a bound parameter rather than concatenated text, so the name needs no quote
            // escaping here.
            string sql = "select DptID,DptNo from Department where DptName=@DptName";
            return DataBaseCom._db.ExecuteDataTable(sql, new  { DptName= DptName });
        }

        #region 数据操作
        public IEnumerable<DepartmentModel> GetChildren(int parentID = 0)
        {
            return DepartmentDal.Instance.GetChildren(parentID);
        }
        public IEnumerable<DepartmentModel> GetAll()
        {
            return DepartmentDal.Instance.GetAll();
        }
        public DepartmentModel GetByNo(string dptNo)
        {
            // Takes the highest DptID when several rows share the number; quotes in the number are
            // doubled.
            return DepartmentDal.Instance.GetTop("DptID", string.Format(" AND DptNo='{0}'", (dptNo ?? string.Empty).Replace("'", "''")), "DESC", 1).FirstOrDefault();
        }
        public DepartmentModel Get(int dptId)
        {
            return DepartmentDal.Instance.GetWhere(string.Format(" AND DptID={0}", dptId)).FirstOrDefault();
        }
        /// <summary>
        /// The fragment is passed through unchanged; callers in this file start it with " AND ".
        /// </summary>
        public IEnumerable<DepartmentModel> GetWhere(string where)
        {
            return DepartmentDal.Instance.GetWhere(where);
        }
        #endregion
    }

}
