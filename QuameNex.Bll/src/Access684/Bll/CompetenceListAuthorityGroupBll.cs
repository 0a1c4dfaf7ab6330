/*
 * Business logic for the CompetenceListAuthority permission groups, reached through one shared
 * instance. Group maintenance checks names in memory before writing. Deleting a group also clears
 * its authority rows, and raw SQL then removes right and employee rows left without a parent.
 * Other methods turn group or employee-right ids into device ids and build DeviceTaskModel rows
 * with status 等待下发 and a JSON payload, stored through DeviceTaskDal. DownloadPermissonCommon
 * chains these lookups into the set and delete calls of CompetenceListAuthorityBll, and the
 * remaining methods forward to CompetenceListAuthorityGroupDal.
 */
namespace QuameNex.Access684.Bll {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using QuameNex.Access684.Dal;
    using QuameNex.Access684.Model;
    using QuameNex.Common;
    using QuameNex.Model;
    using QuameNex.Model.Access684;
    using QuameNex.Common.Data;
    using QuameNex.Access684.Bll;

    /// <summary>
    /// 权限组Bll(静态构造,单例模式)
    /// </summary>
    public class CompetenceListAuthorityGroupBll {
        public static CompetenceListAuthorityGroupBll Instance {
            get { return QuameNex.Common.Provider.SingletonProvider<CompetenceListAuthorityGroupBll>.Instance; }
        }

        public IEnumerable<CompetenceListAuthorityGroupModel> GetAll() {
            return CompetenceListAuthorityGroupDal.Instance.GetAll();
        }

        public IEnumerable<CompetenceListAuthorityGroupModel> GetWhere(string where) {
            return CompetenceListAuthorityGroupDal.Instance.GetWhere(where);
        }

        //判断权限组名称是否被已存在-单个权限
        public bool HasComGroupBy(string CompetenceGroupName, int CompetenceGroupID = 0) {
            // This is the same in-memory check as in CompetenceGroupBll, here on Name and Id. The
            // default Id 0 is for new groups and skips no row unless one has Id 0.
            return CompetenceListAuthorityGroupDal.Instance.GetAll().ToList().Any(n => n.Name == CompetenceGroupName && (n.Id != CompetenceGroupID));
        }
        /// <summary>
        /// 添加权限组-单个权限
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int AddGroup(CompetenceListAuthorityGroupModel model, out string msg) {
            // msg is set to the success text before the insert and is changed only for a duplicate
            // name. Callers must judge success by the returned value, which is 0 for a duplicate.
            msg = "添加成功";
            if (HasComGroupBy(model.Name)) {
                msg = "权限组名称已存在！";
                return 0;
            }
            return CompetenceListAuthorityGroupDal.Instance.InsertIdentityBy(model, "id");
        }
        /// <summary>
        /// 编辑权限组-单个权限
        /// </summary>
        public string UpdateGroup(CompetenceListAuthorityGroupModel model) {
            // The result of Update is not examined, so any write that passes the name check
            // returns "UpdateSuccess".
            if (HasComGroupBy(model.Name, model.Id)) {
                return "权限组名称已存在！";
            } CompetenceListAuthorityGroupDal.Instance.Update(model, "id", model.Id.ToString());
            return "UpdateSuccess";
        }
        /// <summary>
        /// 删除权限组-单个权限,删除权限组、删除权限组关联的权限点、删除权限组关联的人员权限组
        /// </summary>
        public void DeleteGroup(int GroupID) {
            // Order matters: authority rows pointing at the group go first, then the group row.
            // The SQL below then deletes CompetenceListAuthorityRight rows whose group no longer
            // exists, followed by employee rows that no right row references. The second statement
            // sees the first one's deletions, so employees linked only through this group are
            // removed too. The cleanup is not limited to this group and clears any older orphans
            // as well.
            CompetenceListAuthorityDal.Instance.DeleteWhere(" and objectid = " + GroupID);
            CompetenceListAuthorityGroupDal.Instance.Delete(GroupID, "id");
            //删除不存在关联的数据
            string sql = @"DELETE CompetenceListAuthorityRight FROM CompetenceListAuthorityRight CR
LEFT JOIN CompetenceListAuthorityGroup CG ON CR.CompetenceListAuthorityGroupId=CG.Id
WHERE CG.Id IS NULL 
DELETE CompetenceListAuthorityEmployee FROM CompetenceListAuthorityEmployee CE 
LEFT JOIN CompetenceListAuthorityRight CR ON CR.EmployeeRightId=CE.Id
WHERE CR.Id IS NULL";
            DataBaseCom._db.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// //下载权限,参数：所选的权限组Id，
        /// </summary>
        /// <param name="keyValue">权限组id</param>
        /// <param name="isDelete">isDelete=0参数下载，isDelete=1删除这个组，isDelete=2组替换</param>
        public void DownloadPermissonCommon(string keyValue, int isDelete) {
            // keyValue is a comma list of ids matched against EmployeeRightId of right rows. Each
            // id is parsed with GetInt before it reaches the SQL, so "5,7" gives the filter " and
            // EmployeeRightId in (5,7)".
            if (string.IsNullOrEmpty(keyValue)) return;

            int[] groupIds = (from t in StringHelper.SplitString(keyValue, ",")
                              select PublicMethod.GetInt(t)).ToArray();
            List<int> competenceListAuthorityGroupIds = new List<int>();
            IEnumerable<CompetenceListAuthorityRightModel> models = CompetenceListAuthorityRightDal.Instance.GetAll(" and EmployeeRightId in (" + string.Join(",", groupIds) + ")");
            if (models != null) {
                competenceListAuthorityGroupIds.AddRange(models.Select(s => s.CompetenceListAuthorityGroupId).Distinct());
            }
            // Returning here covers both a null result and right rows that yield no group ids, so
            // no device lookup or task is made.
            if (competenceListAuthorityGroupIds.Count == 0) return;
            // The three branches below all need right rows and devices. isDelete 0 sets device and
            // employee permissions, 1 deletes them, and 2 deletes and then sets them again. Any
            // other value does nothing.
            List<int> deviceIds = CompetenceListAuthorityDal.Instance.GetDevices(string.Join(",", competenceListAuthorityGroupIds));//根据途径组获取终端Id
            //下载权限
            if (models != null && deviceIds != null && models.Count() > 0 && deviceIds.Count() > 0 && isDelete == 0) {
                //1 更新权限数据库数据和迪运终端权限(isDelete=0参数下载)
                CompetenceListAuthorityBll.Instance.SetDeviceCom(deviceIds, groupIds, null);
                //2 下发员工权限(isDelete=0参数下载)
                CompetenceListAuthorityBll.Instance.SetEmpCom(deviceIds, groupIds.ToList());//更新权限数据库数据和迪运终端权限
            }
            //删除这个组
            else if (models != null && deviceIds != null && models.Count() > 0 && deviceIds.Count() > 0 && isDelete == 1) {
                //1 ********删除权限数据库数据和迪运终端权限
                List<int> rightIds = models.Select(t => t.PermID).Distinct().ToList();//根据权限组Id，获取权限点
                // DeleteDeviceCom takes the distinct permission point ids as strings, so the
                // PermID values are converted one by one.
                List<string> rightValue = new List<string>();
                foreach (var id in rightIds) { rightValue.Add(id.ToString()); }
                CompetenceListAuthorityBll.Instance.DeleteDeviceCom(deviceIds, rightValue);//删除权限点
                //2********删除员工权限(isDelete =1删除这个组)
                CompetenceListAuthorityBll.Instance.DeleteEmpCom(deviceIds, keyValue);
            } else if (models != null && deviceIds != null && models.Count() > 0 && deviceIds.Count() > 0 && isDelete == 2) {
                //1 ********删除权限数据库数据和迪运终端权限
                List<int> rightIds = models.Select(t => t.PermID).Distinct().ToList();//根据权限组Id，获取权限点
                List<string> rightValue = new List<string>();
                foreach (var id in rightIds) { rightValue.Add(id.ToString()); }
                CompetenceListAuthorityBll.Instance.DeleteDeviceCom(deviceIds, rightValue);//删除权限点
                //2********删除员工权限
                CompetenceListAuthorityBll.Instance.DeleteEmpCom(deviceIds, keyValue);
                //1、更新权限数据库数据和迪运终端权限
                CompetenceListAuthorityBll.Instance.SetDeviceCom(deviceIds, groupIds, null);
                //2、下发员工权限
                CompetenceListAuthorityBll.Instance.SetEmpCom(deviceIds, groupIds.ToList());
            }
        }

        /// <summary>
        /// 权限管理获取子集
        /// ParentID为0,则获取所有集合（没有层级）
        /// </summary>
        /// <param name="parentid"></param>
        /// <returns></returns>
        public IEnumerable<CompetenceListAuthorityGroupModel> GetChildren(int parentid = 0) {
            return CompetenceListAuthorityGroupDal.Instance.GetChildren(parentid);
        }

        /// <summary>
        /// 添加单门权限组
        /// 通过存储过程形式，进行下发设备权限和添加授权时间段
        /// </summary>
        public void AddSingleDoorGroup(string doorIDs, int userID) {
            CompetenceListAuthorityGroupDal.Instance.AddSingleDoorGroup(doorIDs, userID);
        }

        /// <summary>
        /// 获取重复的权限组名称和权限人员编号
        /// </summary>
        /// <param name="groupNames">权限组名称</param>
        /// <param name="competenceListAuthorityEmployeeIDs">权限人员编号</param>
        /// <returns></returns>
        public string GetRepeatedRight(string groupNames, string competenceListAuthorityEmployeeIDs) {
            // If either argument is null or empty, the DAL is not called and an empty string is
            // returned.
            if (string.IsNullOrEmpty(groupNames) || string.IsNullOrEmpty(competenceListAuthorityEmployeeIDs)) {
                return string.Empty;
            }
            return CompetenceListAuthorityGroupDal.Instance.GetRepeatedRight(groupNames, competenceListAuthorityEmployeeIDs);
        }

        /// <summary>
        /// 删除单门授权时的重复权限
        /// </summary>
        /// <param name="groupNames">权限组名称</param>
        /// <param name="competenceListAuthorityEmployeeID">权限人员编号</param>
        /// <returns></returns>
        public int DeleteRepeatedSingleDoorRight(string groupNames, int competenceListAuthorityEmployeeID) {
            return CompetenceListAuthorityGroupDal.Instance.DeleteRepeatedSingleDoorRight(groupNames, competenceListAuthorityEmployeeID);
        }

        /// <summary>
        /// 根据权限组Id获取终端设备Id
        /// </summary>
        /// <param name="groupIds"></param>
        /// <returns></returns>
        public List<int> GetDeviceIdsByGroupId(string groupIds) {
            List<int> list = new List<int>();
            if (string.IsNullOrEmpty(groupIds)) return list;
            // Each id is parsed to an int before joining, so "3,4" gives "... WHERE ObjectID IN
            // (3,4)".
            string ids = string.Join(",", StringHelper.SplitString(groupIds, ",").Select(t => PublicMethod.GetInt(t)));
            string sql = string.Format("select DeviceID from CompetenceListAuthority WHERE ObjectID IN ({0})", ids);
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, null);
            if (dt == null) return list;
            foreach (DataRow item in dt.Rows) {
                // A value that cannot be converted becomes 0. The Contains check keeps each device
                // id once, in first-seen order.
                int temp = ConvertHelper.ToInt32(item[0].ToString(), 0);
                if (!list.Contains(temp)) list.Add(temp);
            }
            return list;
        }

        /// <summary>
        /// 根据临时授权权限组编码Id获取终端设备Id
        /// </summary>
        /// <param name="groupDId"></param>
        /// <returns></returns>
        public List<int> GetDeviceIdsByVisitorGroupDId(string groupDId) {
            List<int> list = new List<int>();
            if (string.IsNullOrEmpty(groupDId)) { return list; }
            // The relation table links the given group DId to authority groups, and each linked
            // authority row gives a device. groupDId is parsed to an int first.
            string sql = string.Format(@"select a.DeviceID
                            from Visitor_PublicPermDevPermRelation as r 
                            inner join CompetenceListAuthority as a on r.CompetenceListAuthorityGroupId=a.ObjectID
							WHERE R.CompetenceGroupDId = {0}", PublicMethod.GetInt(groupDId));
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, null);
            if (dt == null) return list;
            foreach (DataRow item in dt.Rows) {
                int temp = ConvertHelper.ToInt32(item[0].ToString(), 0);
                if (!list.Contains(temp)) list.Add(temp);
            }
            return list;
        }

        public void SendDeleteDoorPerm(List<CompetenceListAuthorityModel> comps, int permId) {
            if (comps.Count == 0) { return; }
            // Rows are grouped by DeviceID, and one DelPermission task is built per device that
            // appears in the device list. Devices missing from that list are skipped.
            var qq = from c in comps
                     group c by c.DeviceID;
            var devices = DeviceListBll.Instance.GetAll().ToList();
            foreach (var c in qq) {
                var d = devices.FirstOrDefault(x => x.DeviceID == c.Key);
                if (d == null) { continue; }
                var t = new DeviceTaskModel() {
                    DeviceID = c.Key,
                    DeviceSerialNumber = d.DeviceSerialNumber,
                    TaskCommand = "DelPermission",
                    TaskName = "删除门点权限-公共",
                    ActionType = true,
                    TaskStatus = (int)VerificationStatusEnum.等待下发,
                    TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                // The payload holds one entry per row, each with the same permId and the row's
                // ValidDoorNo as ReaderID. Two doors on one device give
                // {"DelTabData":[{"TabPermission":[{"PermID":"9","ReaderID":"1"},{"PermID":"9","ReaderID":"2"}]}]}.
                StringBuilder sb = new StringBuilder("{\"DelTabData\":[{\"TabPermission\":[");
                foreach (var e in c) {
                    sb.Append("{\"PermID\":\"");
                    sb.Append(permId);
                    sb.Append("\",\"ReaderID\":\"");
                    sb.Append(e.ValidDoorNo);
                    sb.Append("\"},");
                }
                // Each group has at least one row, so a trailing comma always exists here before
                // the closing brackets are added.
                sb.Remove(sb.Length - 1, 1);
                sb.Append("]}]}");
                t.TaskContents = sb.ToString();
                DeviceTaskDal.Instance.InsertIdentityBy(t, "taskid");
            }
        }

        public void SendAddDoorPerm(List<CompetenceListAuthorityModel> comps, int permId) {
            if (comps.Count == 0) { return; }
            var newTask = new DeviceTaskModel() {
                TaskCommand = "SetCompetence",
                TaskName = "添加门点权限-公共",
                ActionType = true,
                TaskStatus = (int)VerificationStatusEnum.等待下发,
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            // Only the first element's DeviceID is used, so this method builds a single task for
            // one device. The ids of all elements are still passed to the lookup below.
            var device = DeviceListDal.Instance.Get(comps[0].DeviceID.ToString(), "deviceid");
            if (device != null) {
                string ids = string.Join(",", comps.Select(x => x.Id));
                DataTable dt = CompetenceListAuthorityBll.Instance.FindCompetenceListAuthorityDataTable(ids, permId);
                // A task is stored only if the device exists and the lookup returned rows.
                if (dt != null && dt.Rows.Count > 0) {
                    newTask.DeviceID = device.DeviceID;
                    newTask.DeviceSerialNumber = device.DeviceSerialNumber;
                    newTask.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", dt);
                    // Boolean text produced by the serializer is turned into 1 and 0. The
                    // replacement runs over the whole JSON string, not only the boolean columns.
                    newTask.TaskContents = newTask.TaskContents.Replace("True", "1").Replace("False", "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(newTask, "taskid");
                }
            }
        }

        /// <summary>
        /// 根据权限组下的id获取终端、卡片等信息,删除下发设备权限等功能
        /// <param name="empCompIds">CompetenceListAuthorityEmployee表的id集合</param>
        /// </summary>
        public List<EmpCompValidDoor> GetEmpCompValidDoors(string empCompIds) {
            // Non-empty input is normalized to parsed ints, for example " 12,x" into whatever
            // GetInt returns for each part.
            string ids = string.IsNullOrEmpty(empCompIds) ? empCompIds : string.Join(",", StringHelper.SplitString(empCompIds, ",").Select(t => PublicMethod.GetInt(t)));
            // Employee-right ids are joined through right, group and authority rows. The query
            // returns one row per employee, permission point and valid door.
            string sql = string.Format(@"SELECT CE.Id,CE.EmployeeId,CR.PermID,C.DeviceID,C.ValidDoorNo FROM CompetenceListAuthorityEmployee CE 
INNER JOIN CompetenceListAuthorityRight CR ON CE.Id=CR.EmployeeRightId
INNER JOIN CompetenceListAuthorityGroup CG ON CG.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthority C ON C.ObjectID=CG.Id
WHERE CE.Id IN ({0})", ids);
            return DataBaseCom._db.ExecuteReader<EmpCompValidDoor>(sql, null).ToList();
        }

        /// <summary>
        /// This works like the overload above, except that PermID comes from each row. Rows are
        /// regrouped by PermID within a device, so entries sharing a PermID sit next to each other
        /// in the payload.
        /// </summary>
        public void SendDeleteDoorPerm(List<EmpCompValidDoor> empCompValidDoors) {
            if (empCompValidDoors.Count == 0) { return; }
            var qq = from c in empCompValidDoors
                     group c by c.DeviceID;
            var devices = DeviceListBll.Instance.GetAll().ToList();
            foreach (var c in qq) {
                var d = devices.FirstOrDefault(x => x.DeviceID == c.Key);
                if (d == null) { continue; }
                var t = new DeviceTaskModel() {
                    DeviceID = c.Key,
                    DeviceSerialNumber = d.DeviceSerialNumber,
                    TaskCommand = "DelPermission",
                    TaskName = "删除门点权限-公共",
                    ActionType = true,
                    TaskStatus = (int)VerificationStatusEnum.等待下发,
                    TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                StringBuilder sb = new StringBuilder("{\"DelTabData\":[{\"TabPermission\":[");
                foreach (var g in c.GroupBy(x => x.PermID)) {
                    foreach (var e in g) {
                        sb.Append("{\"PermID\":\"");
                        sb.Append(g.Key);
                        sb.Append("\",\"ReaderID\":\"");
                        sb.Append(e.ValidDoorNo);
                        sb.Append("\"},");
                    }
                }
                sb.Remove(sb.Length - 1, 1);
                sb.Append("]}]}");
                t.TaskContents = sb.ToString();
                DeviceTaskDal.Instance.InsertIdentityBy(t, "taskid");
            }
        }

        /// <summary>
        /// 权限管理-选择了为人脸登记机的设备
        /// 通过存储过程获取权限组下的终端设备、卡片等信息,删除下发设备权限等功能
        /// </summary>
        public DataTable GetFaceDevicesByGroupId(int groupId) {
            // The device table is produced by the DAL for the given group id, as described above.
            return CompetenceListAuthorityGroupDal.Instance.GetFaceDevicesByGroupId(groupId);
        }

        /// <summary>
        /// 权限管理-临时授权权限-选择了为人脸登记机的设备
        /// 通过存储过程获取临时授权权限组下的终端设备、卡片等信息,删除下发设备权限等功能
        /// <param name="groupDId">公共权限组Id</param>
        /// </summary>
        public DataTable GetFaceDevicesByVisitorGroupDId(int groupDId) {
            return CompetenceListAuthorityGroupDal.Instance.GetFaceDevicesByVisitorGroupDId(groupDId);
        }
    }
}
