/*
 * Business logic for system users: login, creating, editing and deleting accounts, passwords, role
 * binding, menu and button permissions, department tree scope and ignored doors. Storage is
 * delegated to UserDal, RoleDal, NavigationDal and the department DALs. AddUser, EditUser,
 * DeleteUser and EditPassowrd return a JsonMessage string; its Data holds the DAL result as text,
 * or -2 for a duplicate user name. Logins are written through LogDal, and user adds and edits
 * through LogBll. GetDepartmentTreeData reads and overwrites the static Model.LoginUtil._user, so
 * that object must be set for the current login before it is called.
 */
using System.Data;
using System.Linq;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model;

namespace QuameNex.Bll
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 系统用户业务逻辑
    /// </summary>
    public class BLLSYSUSERS
    {
        /// <summary>
        /// 实例
        /// </summary>
        public static BLLSYSUSERS Instance
        {
            // Returns the one shared instance from SingletonProvider, so every caller uses the
            // same object. The class keeps no fields of its own.
            get { return SingletonProvider<BLLSYSUSERS>.Instance; }
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="from">来自管理后台0，前台1</param>
        /// <returns></returns>
        public bool UserLogin(string userName, string password,int from=1)
        {
            // A null or empty name or password fails at once, without touching the database.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return false;
            }
            // The account is looked up by name, and an unknown name ends in false.
            User u = UserDal.Instance.GetUserBy(userName);
            if (u == null)
            {
                return false;
            }
            string psd = StringHelper.MD5string(password + u.PassSalt);
            // On a match, a login record is written with the client IP, the current time, the
            // user's KeyId, empty key and table names and the Login operation type, and then true
            // is returned. A from value of 0 picks the visitor-labelled business name; any other
            // value picks the plain login name.
            if (u.PassWord.Equals(password))
            {
                LogModel model = new LogModel();
                if (from == 0)
                {
                    model.BusinessName = "访客_用户登录";
                }
                else
                {
                    model.BusinessName = "用户登录";
                }
                model.OperationIp = PublicMethod.GetClientIP();
                model.OperationTime = DateTime.Now;

                model.PrimaryKey = "";
                model.UserId = u.KeyId;
                model.TableName = "";
                model.OperationType = (int) OperationType.Login;

                LogDal.Instance.Insert(model);
                

                return true;
            }
            return false;
        }

        /// <summary>
        /// 用户名验证。
        /// </summary>
        /// <param name="username"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool HasUserName(string username, int userId = 0)
        {
            // Loads every user through GetAll and filters in memory. The given userId is excluded
            // so an edit does not clash with its own row. With the default 0, a match against any
            // user whose KeyId isn't 0 counts as taken.
            return UserDal.Instance.GetAll().Where(n => n.UserName == username && n.KeyId != userId).Any();
        }

        /// <summary>
        /// 添加用户。
        /// </summary>
        /// <param name="u"></param>
        /// <param name="roleIds">角色id字符串，格式：roleId1,roleId2,...</param>
        /// <returns></returns>
        public string AddUser(User u, string roleIds)
        {
            int res = 0;
            string msg = "用户AddFailed";
            // KeyId is passed so that a model which already has an id is not matched against
            // itself.
            if (this.HasUserName(u.UserName, u.KeyId))
            {
                // -2 marks a duplicate name in the returned JSON. Otherwise Data carries the
                // insert result.
                res = -2;
                msg = "用户名已存在。";
            }
            else
            {
                // The insert result serves as the new user's id, both for role binding and for the
                // log.
                res = UserDal.Instance.Insert(u);
                if (!string.IsNullOrEmpty(roleIds))
                {
                    // A roleIds string like "2,5" becomes [2, 5] through PublicMethod.GetInt.
                    var rids = roleIds.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();
                    UserDal.Instance.AddUserTo(res, rids);
                }
                if (res > 0)
                {
                    msg = "添加新用户成功！";
                    //日志
                    var logHelper = new LogBll<User>();
                    // The new id is copied onto the model before logging, so the add log records
                    // it.
                    u.KeyId = res;
                    logHelper.AddLog(u, "");
                }
            }
            // Success is true only for a positive result, and Data holds that number as text.
            return new JsonMessage() {Success = res > 0, Message = msg, Data = res.ToString() }.ToString();
        }

        /// <summary>
        /// 编辑用户。
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public string EditUser(User u)
        {
            int res;
            string msg = "UpdateFailed";
            if (this.HasUserName(u.UserName, u.KeyId))
            {
                res = -2;
                msg = "用户名已存在。";
            }
            else
            {
                //日志
                var origItem = UserDal.Instance.Get(u.KeyId);
                // The stored row is read just above, before this update, so the log can compare
                // old and new values.
                res = UserDal.Instance.Update(u);
                if (res > 0)
                {
                    msg = "UpdateSuccess";
                    //日志
                    var logHelper = new LogBll<User>();
                    // keyid, password, passsalt and configjson are left out of the change log.
                    logHelper.IgnoreFields(new[] {"keyid", "password", "passsalt","configjson"})
                        .UpdateLog(origItem, u);
                }
                
            }

            return new JsonMessage() {Success = res > 0, Message = msg, Data = res.ToString()}.ToString();
        }

        /// <summary>
        /// 删除用户。
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string DeleteUser(int userId)
        {
            string msg = "DeleteFailed";
            var u = UserDal.Instance.Get(userId);
            int res = 0;
            if (u != null)
            {
                // The account named admin, in any letter case, is refused. A user that is not
                // found leaves res at 0 with the DeleteFailed message.
                if (u.UserName.ToLower() == "admin")
                {
                    msg = "SysAccountCannotDelete";
                }
                else
                {
                    // Role links are removed before the user row itself.
                    UserDal.Instance.DeleteRolesBy(userId);
                    res = UserDal.Instance.Delete(userId);
                    if (res > 0)
                    {
                        msg = "DeleteSuccess";
                    }
                }
            }

            return new JsonMessage() { Success = res > 0, Message = msg, Data = res.ToString() }.ToString();
        }

        /// <summary>
        /// 修改密码。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="newpasswd"></param>
        /// <returns></returns>
        public int EditPassword(int userId, string newpasswd)
        {
            // Returns 0 when the new password is empty or the user does not exist. Otherwise it
            // returns the DAL's update result.
            if (!string.IsNullOrEmpty(newpasswd))
            {
                var u = UserDal.Instance.Get(userId);
                if (u != null)
                {
                    return UserDal.Instance.UpdatePassword(userId, newpasswd);
                }
            }
            return 0;
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="oldPass"></param>
        /// <param name="newPass"></param>
        /// <returns></returns>
        public string EditPassowrd(int userId, string oldPass, string newPass)
        {
            string msg = "UpdateFailed";
            var u = UserDal.Instance.Get(userId);
            int res = 0;
            if (u != null)
            {
                // The old password is compared with the stored PassWord, ignoring case under the
                // current culture. A mismatch keeps res at 0 and sets the wrong-old-password
                // message.
                if (string.Equals(oldPass, u.PassWord, StringComparison.CurrentCultureIgnoreCase))
                {
                    res = UserDal.Instance.UpdatePassword(userId, newPass);
                    if (res > 0)
                    {
                        msg = "UpdateSuccess";
                    }
                }
                else
                {
                    msg = "旧密码不正确。";
                }
            }
            return new JsonMessage() { Success = res > 0, Message = msg, Data = res.ToString() }.ToString();
        }

        /// <summary>
        /// 获取用户的功能按钮权限。
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private DataTable GetNavBtns(int userId)
        {
            //角色id集合
            var roles = UserDal.Instance.GetRolesBy(userId);
            // Reuses the sequence when it is already an array, so it is enumerated only once.
            var rs = roles as Role[] ?? roles.ToArray();
            // With no roles, the id list becomes [0], so the role query still gets a non-empty
            // list.
            var roleIds = rs.Any() ? rs.Select(n => n.KeyId).ToArray() : new[] { 0 };


            var roleDt = RoleDal.Instance.GetNavBtnsBy(roleIds);
            var usernavDt = UserDal.Instance.GetNavBtnsBy(userId);
            //合并后的结果
            var dt = roleDt.Clone();
            // The Clone above copied only the role table's columns, with no rows. Dropping roleid
            // and keyid fits merged rows that no longer belong to a single role.
            dt.Columns.Remove("roleid");
            dt.Columns.Remove("keyid");
            //读取角色对应的功能按钮。
            foreach (DataRow usermenu in roleDt.Rows)
            {
                // Every role row is copied as it is, so a pair granted by two roles appears twice.
                var dr = dt.NewRow();
                dr["navid"] = usermenu["navid"];
                dr["btnid"] = usermenu["btnid"];
                dr["ButtonTag"] = usermenu["ButtonTag"];
                dt.Rows.Add(dr);
            }
            //读取用户个人对应的功能按钮。
            foreach (DataRow usermenu in usernavDt.Rows)
            {
                //NAVID BTNID 作为联合唯一键，避免重复。
                var dls = dt.Select("navid=" + usermenu["navid"] + " and btnid=" + usermenu["btnid"]);
                // A user row is added only when its navid and btnid pair is not present yet. For
                // example, if roles give (3,7) and the user has (3,7) and (3,8), only (3,8) is
                // added.
                if (dls.Length == 0)
                {
                    var dr = dt.NewRow();
                    dr["navid"] = usermenu["navid"];
                    dr["btnid"] = usermenu["btnid"];
                    dr["ButtonTag"] = usermenu["ButtonTag"];
                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }

        /// <summary>
        /// 获取用户角色。
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string GetRolesBy(int userId)
        {
            // Serializes the roles returned by the DAL straight to JSON.
            return JSONhelper.ToJson(UserDal.Instance.GetRolesBy(userId));

        }

        /// <summary>
        /// 获取用户的功能菜单。
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public IEnumerable<Navigation> GetNavsBy(User u)
        {

            // A null user gets an empty list.
            if (u != null)
            {
                int userId = u.KeyId;
                var navs = NavigationDal.Instance.GetAll();
                // An admin gets every navigation item, with no permission lookup.
                if (u.IsAdmin)
                {
                    return navs;
                }
                var cmdDt = UserDal.Instance.GetNavBtnsBy(userId);
                int[] navArr = new int[0];
                //从角色那里获取导航菜单。
                var roles = UserDal.Instance.GetRolesBy(userId);
                var rs = roles as Role[] ?? roles.ToArray();
                // The same [0] fallback applies, so a user without roles still queries cleanly.
                var roleIds = rs.Any() ? rs.Select(n => n.KeyId).ToArray() : new[] { 0 };
                var dataTable = RoleDal.Instance.GetNavBtnsBy(roleIds);
                // The cast requires navid to hold Int32 values. Role rows may repeat a navid.
                navArr = dataTable.AsEnumerable().Select(n => (int)n["navid"]).ToArray();
                if (cmdDt.Rows.Count > 0)
                {
                    //获取用户权限范围内的导航菜单。
                    var navInUser = cmdDt.AsEnumerable().Select(n => (int)n["navid"]).ToArray();
                    //合并无重复的菜单项。
                    if (navArr.Any())
                    {
                        var merged = navArr.ToList();
                        // Appends the user's navids that are not present yet. For example, roles
                        // [1,2] and user [2,5] give [1,2,5].
                        foreach (var i in navInUser.Where(i => !merged.Contains(i)))
                        {
                            merged.Add(i);
                        }
                        navArr = merged.ToArray();
                    }
                    else
                    {
                        // When roles supply no menus, the user's own navids are used unchanged.
                        navArr = navInUser;
                    }
                }

                //将组合到一起的菜单返回。
                if (!navArr.Any())
                {
                    return new List<Navigation>();
                }
                // Keeps the navigation items whose KeyId is in the merged ids. The Where runs only
                // when the result is enumerated.
                return navs.Where(n => navArr.Contains(n.KeyId));
            }
            return new List<Navigation>();

        }

        /// <summary>
        /// 获取树列表
        /// </summary>
        /// <param name="userid">登录用户ID</param>
        /// <param name="isadmin">是否是超级管理员</param>
        /// <param name="flag">1：是当前用户可以管理的数据；0：树型列表显示全部</param>
        /// <returns></returns>
        public string GetDepartmentTreeData(int userid , bool isadmin, ref int flag)
        {
            string json_TreeData = string.Empty;
            // flag starts at 1 and becomes 0 whenever the full tree is returned.
            flag = 1;
            if (!isadmin)
            {
                  // Stores the role id of the logged-in user in the shared LoginUtil._user; the id
                  // is taken from that object, not from the userid argument. Later steps read this
                  // value and overwrite it.
                  Model.LoginUtil._user.UserOperatorID = UserDal.Instance.GetRoleIDBy(Model.LoginUtil._user.KeyId);
                json_TreeData = Department_SelectBll.Instance.GetDepartmentTreegridData(userid, Model.LoginUtil._user.UserOperatorID, isadmin);
                //获取指定角色可以存取的数据
                if (json_TreeData == "[]")
                {
                    // While the tree is the empty JSON array, the loop climbs to the parent role
                    // operator id and retries. For example, if role 5 yields [] and its parent 3
                    // yields data, UserOperatorID stays at 3 and flag stays 1.
                    do //循环获取父级可以管理的数据。
                    {
                        int roleOPerid = Department_SelectDal.Instance.GetRoleOperatorID(Model.LoginUtil._user.UserOperatorID);
                        // A parent id of 0 ends the climb.
                        if (roleOPerid == 0) break; //没有父级的话，跳出循环

                        Model.LoginUtil._user.UserOperatorID = roleOPerid;
                        json_TreeData = Department_SelectBll.Instance.GetDepartmentTreegridData(userid,Model.LoginUtil._user.UserOperatorID, isadmin);
                    } while (json_TreeData == "[]");

                    // If no ancestor has any data, the full department tree is returned with flag
                    // 0.
                    if (json_TreeData == "[]") //没有父级的话，获取全部数据
                    {
                        flag = 0;
                        json_TreeData = Department_AllDal.Instance.GetDepartmentTreegridData();
                        
                    }
                }
            }
            else
            {
             
                 // On the admin branch, flag is 0 and the full tree is returned.
                 flag = 0;
                json_TreeData = Department_AllDal.Instance.GetDepartmentTreegridData();
            }
            return json_TreeData;
            
        }

        /// <summary>
        /// 关联或解除角色
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="roleIds">关联指定的角色，解绑传入 空 即可</param>
        /// <returns></returns>
        public int AddUserToRoles(int userid, string roleIds)
        {
            // All existing role links are removed first, so the call replaces roles rather than
            // adding to them. An empty roleIds only unbinds and reports 1.
            UserDal.Instance.DeleteRolesBy(userid);
            if (string.IsNullOrEmpty(roleIds))
            {
                return 1;
            }
            var rids = roleIds.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();
           return UserDal.Instance.AddUserTo(userid, rids);
        }

        /// <summary>
        /// 此门号是否已在登录用户忽略门的范围之外（禁止此用户操作）
        /// </summary>
        /// <param name="devSn"></param>
        /// <param name="readerId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool IsIgnoredDoor(string devSn, string readerId, int userId)
        {
            // Pass-through to UserDal, which decides whether this device serial and reader pair is
            // an ignored door for the user.
            return UserDal.Instance.IsIgnoredDoor(devSn, readerId, userId);
        }

        public List<int> GetIgnoreDoors(int userId)
        {
            return UserDal.Instance.GetIgnoreDoors(userId);
        }

        /// <summary>
        /// Replaces the user's ignored door ids through UserDal and returns the DAL's bool.
        /// </summary>
        public bool SetIgnoreDoors(int userId,List<int> doorIds)
        {
            return UserDal.Instance.SetIgnoreDoors(userId, doorIds);
        }
    }
}
