/*
 * Business layer for the area tree. Methods forward to AreaListDal, DeviceListDal,
 * AreaDeviceListDal or AreaToIpDal, then either return their models or wrap the outcome in JSON.
 * Before writing, the add, update and delete methods check two rules: an area that holds devices
 * can get no children and cannot be deleted, and area names must be unique. Each reports a
 * JsonMessage whose Success is res > 0. The tree readers rename AreaID and AreaName to id and text
 * for a tree control. The role-based readers climb parent roles through AreaList_SelectDal until
 * some tree is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Dal.Access684;
using QuameNex.Model;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 区域功能
    /// </summary>
    public class AreaListBll
    {
        #region 实例

        public static AreaListBll Instance { get { return SingletonProvider<AreaListBll>.Instance; } }

        #endregion

        public int GetMaxId()
        {
            return AreaListDal.Instance.GetMaxId();
        }

        /// <summary>
        /// 获取所有区域
        /// </summary>
        /// <returns></returns>
        public IEnumerable<AreaListModel> GetAll()
        {
            return AreaListDal.Instance.GetAll();
        }

        public int Add(AreaListModel model)
        {
            return AreaListDal.Instance.Insert(model);
        }

        public int Update(AreaListModel model)
        {
            return AreaListDal.Instance.Update(model);
        }

        /// <summary>
        /// 添加区域服务器
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        public string AddAreaList(AreaListModel area, string NewAreaName)
        {
            // res is the outcome code: 0 means nothing was written, -2 means a duplicate name, and
            // a positive value is the result of the last DAL write. The JSON Data and Success
            // fields are derived from it at the end.
            int res = 0;
            string msg = "AddFailed";
            // An exception thrown anywhere below skips Complete, so disposing the scope rolls back
            // whatever the DAL calls have already written.
            using (TransactionScope trans = new TransactionScope())
            {
                try
                {
                    // With a NewAreaName, a second child of the same parent is created first. It
                    // is named NewAreaName and carries the server addresses, port, address and
                    // contact fields read from the parent's own row.
                    if (!string.IsNullOrEmpty(NewAreaName))
                    {
                        // When the parent has no row, Rows[0] throws, and a DBNull port makes
                        // Convert.ToInt32 throw. In both cases the catch below turns it into an
                        // AddFailed message.
                        DataTable dt = AreaListDal.Instance.GetAreaBy(area.AreaParentID);
                        AreaListModel areaNew = new AreaListModel();
                        areaNew.AreaName = NewAreaName;
                        areaNew.AreaParentID = area.AreaParentID;
                        areaNew.AreaParentName = area.AreaParentName;
                        areaNew.ServerLocalIp = dt.Rows[0]["ServerLocalIp"].ToString();
                        areaNew.ServerInternetIp = dt.Rows[0]["ServerInternetIp"].ToString();
                        areaNew.ServerInternetPort = Convert.ToInt32(dt.Rows[0]["ServerInternetPort"]);
                        areaNew.AreaAddress = dt.Rows[0]["AreaAddress"].ToString();
                        areaNew.AreaContacts = dt.Rows[0]["AreaContacts"].ToString();
                        areaNew.AreaPhone = dt.Rows[0]["AreaPhone"].ToString();

                        // Passing 0 excludes from the name comparison only an area whose id is 0.
                        if (HasAreaByName(areaNew.AreaName,0))
                        {
                            res = -2;
                            msg = "区域名称已存在";
                        }
                        else
                        {
                            res = AreaListDal.Instance.InsertIdentityBy(areaNew, "areaid");
                            if (res > 0)
                            {
                                // The parent id and the new area's id go to UpdateAreaDev, and its
                                // return value replaces res, so from here on res no longer holds
                                // the new id.
                                res = AreaListDal.Instance.UpdateAreaDev(area.AreaParentID, res);
                                msg = "添加成功";
                            }
                        }
                    }
                    // This runs both when no NewAreaName was given (res still 0) and after a
                    // successful clone. A duplicate clone name (-2) skips adding the requested
                    // area.
                    if (res != -2)
                    {
                        // The count is taken after the clone step, inside the same transaction, so
                        // it sees the parent's devices as UpdateAreaDev left them.
                        var devs = DeviceListDal.Instance.CountWhere(new { AreaID = area.AreaParentID });
                        if (devs > 0)
                        {
                            msg = "上级区域已绑定设备，不能添加子区域。";
                        }
                        else
                        {
                            var areaname = HasAreaByName(area.AreaName, 0);
                            if (areaname == true)
                            {
                                res = -2;
                                msg = "区域名称已存在";
                            }
                            else
                            {
                                // The returned value is the one this method treats as a new area's
                                // id, and it becomes res and the JSON Data.
                                res = AreaListDal.Instance.InsertIdentityBy(area, "areaid");
                                if (res > 0)
                                {
                                    msg = "添加成功";
                                }
                            }

                        }
                    }
                    // The scope is completed only when the area was added, so a rejection rolls back
                    // the cloned area and its moved devices.
                    if (res > 0) trans.Complete();
                }
                catch (Exception exp)
                {
                    // The exception message is appended directly after "AddFailed", with no
                    // separator.
                    msg = "AddFailed" + exp.Message;
                }
            }
            JsonMessage jsonMsg = new JsonMessage();
            jsonMsg.Data = res.ToString();
            jsonMsg.Message = msg;
            jsonMsg.Success = res > 0;
            return jsonMsg.ToString();
        }

        /// <summary>
        /// 修改区域服务器
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        public string UpdateAreaList(AreaListModel area)
        {
            // Unlike AddAreaList, no transaction is opened; the checks and the single Update run
            // directly.
            string msg = "UpdateFailed";
            int res = 0;

            // Any update is rejected while the area's parent has devices bound, even one that
            // keeps the same parent.
            var devs = DeviceListDal.Instance.CountWhere(new { AreaID = area.AreaParentID });
            if (devs > 0)
            {
                msg = "上级区域已绑定设备，不能添加子区域。";
            }
            else
            {
                // Passing the area's own id excludes it from the duplicate check, so saving area 5
                // under its current name is not a clash with itself.
                var areaname = HasAreaByName(area.AreaName, area.AreaID);
                if (areaname == true)
                {
                    msg = "区域名称已存在";
                }
                else
                {
                    // The update is keyed on the areaid column, with the id passed as text. A
                    // result of 0 leaves Success false.
                    res = AreaListDal.Instance.Update(area, "areaid", area.AreaID.ToString());
                    if (res > 0)
                    {
                        msg = "UpdateSuccess";
                    }
                }
            }

            JsonMessage jsonMsg = new JsonMessage();
            jsonMsg.Data = res.ToString();
            jsonMsg.Message = msg;
            jsonMsg.Success = res > 0;
            return jsonMsg.ToString();
        }

        /// <summary>
        /// 删除区域服务器
        /// </summary>
        /// <param name="areaid"></param>
        /// <returns></returns>
        public string DeleteAreaList(int areaid)
        {
            int res = 0;
            string msg = "DeleteFailed";
            AreaListDal.Instance.Get(areaid.ToString(), "AreaID"); //获取区域服务器信息
            // Deletion is refused first when devices are bound to the area, then when it still has
            // child areas; only after both checks is the row removed.
            var devs = DeviceListDal.Instance.CountWhere(new { AreaID = areaid });
            if (devs > 0)
            {
                msg = "区域下已绑定设备，不能删除。";
            }
            else if (AreaListDal.Instance.GetChildren(areaid).Count() > 0) //判断是否有下级区域服务器
            {
                msg = "有下级区域数据，不能删除。";
            }
            else
            {
                res = AreaListDal.Instance.Delete(areaid, "AreaID"); //删除区域服务器
                if (res > 0)
                {
                    msg = "DeleteSuccess";
                }
            }
            JsonMessage jsonMsg = new JsonMessage();
            jsonMsg.Data = res.ToString();
            jsonMsg.Message = msg;
            jsonMsg.Success = res > 0;
            return jsonMsg.ToString();
        }

        /// <summary>
        /// 删除区域服务器
        /// </summary>
        /// <param name="areaids"></param>
        /// <returns></returns>
        public string DeleteAreaList(string areaids)
        {
            int res = 0;
            // An empty or non-numeric entry, such as the trailing one in "3,4,", makes
            // Convert.ToInt32 below throw FormatException before anything is checked or deleted.
            string[] areaid = areaids.Split(',');
            string msg = "DeleteFailed";
            // The single delete's checks, for every area first; child areas deleted in the same
            // batch do not count.
            var ids = areaid.Select(s => Convert.ToInt32(s)).ToList();
            if (ids.Any(id => DeviceListDal.Instance.CountWhere(new { AreaID = id }) > 0))
            {
                msg = "区域下已绑定设备，不能删除。";
            }
            else if (ids.Any(id => AreaListDal.Instance.GetChildren(id).Any(c => !ids.Contains(c.AreaID))))
            {
                msg = "有下级区域数据，不能删除。";
            }
            else
            {
                // Deletes run in the order given, and res sums the DAL results, so Data reports
                // the total over the batch.
                foreach (int id in ids)
                {
                    res += AreaListDal.Instance.Delete(id, "AreaID");
                    if (res > 0)
                    {
                        msg = "DeleteSuccess";
                    }
                }
            }
            JsonMessage jsonMsg = new JsonMessage();
            jsonMsg.Data = res.ToString();
            jsonMsg.Message = msg;
            jsonMsg.Success = res > 0;
            return jsonMsg.ToString();
        }

        /// <summary>
        /// 删除单个区域
        /// </summary>
        /// <param name="keyid"></param>
        /// <returns></returns>
        public int Delete(int keyid)
        {
            return AreaListDal.Instance.Delete(keyid);
        }

        /// <summary>
        /// 获取区域树形treegrid数据
        /// </summary>
        /// <returns>json格式的treegrid数据</returns>
        public string GetAreaListTreegridData()
        {
            // Id 0 is the root, so GetChildren(0) returns the top-level areas, which are
            // serialized as the DAL built them.
            var data = AreaListDal.Instance.GetChildren(0);
            return JSONhelper.ToJson(data);
        }


        /// <summary>
        /// 获取区域树形treegrid数据
        /// </summary>
        /// <returns>json格式的treegrid数据</returns>
        public string GetAreaListTreegridDeviceData()
        {
            var data = AreaDeviceListDal.Instance.GetChildrenDevice(0);
            return JSONhelper.ToJson(data);
        }

        /// <summary>
        /// 获取区域树形treegrid数据
        /// </summary>
        /// <returns>json格式的treegrid数据</returns>
        public string GetAreaListToIpData()
        {
            var data = AreaToIpDal.Instance.GetChildren(0);
            return JSONhelper.ToJson(data);
        }
        /// <summary>
        /// 获取区域树形Json数据
        /// </summary>
        /// <returns>json格式</returns>
        public string GetAreaDeviceListJsonData()
        {
            // The renames are plain text replacements over the whole JSON string. Every occurrence
            // is rewritten, including inside values or longer names containing AreaID or AreaName.
            // The two methods below do the same.
            return GetAreaListTreegridDeviceData().Replace("AreaID", "id").Replace("AreaName", "text");
        }

        /// <summary>
        /// 获取区域树形Json数据
        /// </summary>
        /// <returns></returns>
        public string GetAreaListJsonData()
        {
            return GetAreaListTreegridData().Replace("AreaID", "id").Replace("AreaName", "text");
        }

        public string GetAreaListToIpJsonData()
        {
            return GetAreaListToIpData().Replace("AreaID", "id").Replace("AreaName", "text");
        }
        /// <summary>
        /// 判断区域名称是否存在
        /// </summary>
        /// <param name="AreaName"></param>
        /// <param name="AreaID"></param>
        /// <returns></returns>
        public bool HasAreaByName(string AreaName, int AreaID = 0)
        {
            // Every area is loaded and compared in memory with ==, so the match is exact and
            // case-sensitive. The area whose id equals AreaID is skipped, which lets an update
            // keep its own name.
            return AreaListDal.Instance.GetAll().ToList().Any(n => n.AreaName == AreaName && n.AreaID != AreaID);
        }

        /// <summary>
        /// 根据区域ID获取区域信息
        /// </summary>
        /// <returns></returns>
        public string GetAreaByID(int AreaID)
        {
            return JSONhelper.DataTable2Json(AreaListDal.Instance.GetAreaByID(AreaID));
        }

        public string GetAreaTreegridData(int roleid, bool isadmin)
        {
            string json = string.Empty;
            // Non-admins get only the areas their role sees, starting at root 0; admins get the
            // whole device tree.
            if (!isadmin)
            {
                json = JSONhelper.ToJson(AreaDeviceListDal.Instance.GetChildrenDevice(roleid, 0));
            }
            else
            {
                json = JSONhelper.ToJson(AreaDeviceListDal.Instance.GetChildrenDevice(0));
            }

            return json;
        }

        /// <summary>
        /// 根据用户权限获取区域点
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="isAdmin">管理员标识</param>
        /// <returns>区域点</returns>
        public IEnumerable<AreaDeviceListModel> GetByUser(int userId, bool isAdmin)
        {
            if (isAdmin)
            {
                return AreaDeviceListDal.Instance.GetAll();
            }
            // Non-admins see the area points of the role looked up for userId.
            var roleid = UserDal.Instance.GetRoleIDBy(userId);

            return AreaDeviceListDal.Instance.GetByRole(roleid);
        }

        public string GetAreaTreegridDataToIp(int roleid, bool isadmin)
        {
            string json = string.Empty;
            if (!isadmin)
            {
                json = JSONhelper.ToJson(AreaToIpDal.Instance.GetChildren(roleid, 0));
            }
            else
            {
                json = JSONhelper.ToJson(AreaToIpDal.Instance.GetChildren(0));
            }

            return json;
        }

        /// <summary>
        /// When the user's role sees nothing, its parent roles are tried in turn
        /// (up the RoleOperatorID chain), and the full tree is shown last.
        /// </summary>
        public string GetAreaTreeDataToIp(bool isadmin)
        {
            string json = string.Empty;
            if (!isadmin)
            {
                // Only the local roleid changes during the climb. GetAreaTreeData does the same
                // climb but writes each role into LoginUtil._user.UserOperatorID.
                var roleid = UserDal.Instance.GetRoleIDBy(LoginUtil._user.KeyId);
                json = GetAreaTreegridDataToIp(roleid, isadmin).Replace("AreaID", "id").Replace("AreaName", "text");
                // The comparison is against the literal "[]", so only that exact text triggers the
                // climb to parent roles.
                if (json == "[]")
                {
                    while (true)
                    {
                        // GetRoleOperatorID gives the parent role, and 0 ends the chain. Example:
                        // role 12 has an empty tree and its parent is role 5 with areas, so role
                        // 5's tree is returned.
                        var roleidup = AreaList_SelectDal.Instance.GetRoleOperatorID(roleid);
                        if (roleidup == 0)
                        {
                            break;
                        }
                        roleid = roleidup;
                        json = GetAreaTreegridDataToIp(roleid, isadmin).Replace("AreaID", "id").Replace("AreaName", "text");

                        if (json != "[]")
                        {
                            break;
                        }
                    }
                    // This is reached when no role up the chain sees any area, and the full tree
                    // is returned instead.
                    if (json == "[]")
                    {
                        json = GetAreaListToIpJsonData();
                    }
                }
            }
            else
            {
                json = GetAreaListToIpJsonData();
            }
            return json;
        }

        public string GetAreaTreeData(bool isadmin)
        {
            string json = string.Empty;
            if (!isadmin)
            {
                // The role is stored in the shared LoginUtil._user.UserOperatorID, and the loop
                // below advances that field. After the call it holds the role whose tree was
                // returned, or the last role tried.
                int roleid = LoginUtil._user.UserOperatorID = UserDal.Instance.GetRoleIDBy(LoginUtil._user.KeyId);
                json = GetAreaTreegridData(roleid, isadmin).Replace("AreaID", "id").Replace("AreaName", "text");
                if (json == "[]")
                {
                    while (true)
                    {
                        var roleidup = AreaList_SelectDal.Instance.GetRoleOperatorID(LoginUtil._user.UserOperatorID);
                        if (roleidup == 0)
                        {
                            break;
                        }
                        LoginUtil._user.UserOperatorID = roleidup;
                        json = GetAreaTreegridData(LoginUtil._user.UserOperatorID, isadmin).Replace("AreaID", "id").Replace("AreaName", "text");

                        if (json != "[]")
                        {
                            break;
                        }
                    }
                    if (json == "[]")
                    {
                        // This falls back to the full device tree when no role in the chain sees
                        // any area.
                        json = GetAreaDeviceListJsonData();
                    }
                }
            }
            else
            {
                json = GetAreaDeviceListJsonData();
            }
            return json;
        }




        public IEnumerable<AreaListModel> GetAreaFileterList(bool isadmin)
        {
            IEnumerable<AreaListModel> areaList = null;
            // The list is filtered by the shared LoginUtil.roleID. An empty result falls back to
            // all areas, while a null one is returned as null.
            areaList = AreaListDal.Instance.GetAreaByFileterList(LoginUtil.roleID);

            if (areaList != null && areaList.Count() <= 0)
            {
                areaList = AreaListDal.Instance.GetAll();
            }

            return areaList;
        }

    }
}
