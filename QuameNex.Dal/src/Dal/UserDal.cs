/*
 * Reads and writes users in Sys_Users and the tables tied to them: role links in Sys_UserRoles,
 * department links, per-operator ignored doors, card and fingerprint columns, and key/value rows
 * in Options. Every query goes through the shared DataBaseCom._db helper, most with
 * anonymous-object parameters and some with SQL text built by string formatting. GetJsonData pages
 * the operator list two ways: a recursive role-hierarchy query when LoginUtil.roleID is nonzero,
 * and a stored-procedure page over vSys_Users otherwise. Both paths feed their rows through
 * ConvertToTankReadings into a binding collection. Callers reach the class through the Instance
 * property.
 */
namespace QuameNex.Dal
{
    using QuameNex.Common.Data;
    using QuameNex.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using BindingCollection;
    using QuameNex.Common;
    using System.Text;
    using QuameNex.Common.Provider;
    using System.Transactions;

    /// <summary>
    /// Repository for User rows built on BaseRepository&lt;User&gt;; Update is overridden to hand
    /// the entity straight to DataBaseCom._db.Update, and the class keeps no fields of its own.
    /// </summary>
    public class UserDal : BaseRepository<User>
    {

        
        /// <summary>
        /// 获取实例
        /// </summary>
        public static UserDal Instance
        {
            // Every access goes through SingletonProvider<UserDal>.Instance; since the class holds
            // no instance state, sharing one object carries no per-caller data.
            get { return SingletonProvider<UserDal>.Instance; }
        }


        /// <summary>
        /// 更新当前用户的配置文件信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="configJson"></param>
        /// <returns></returns>
        public int UpdateUserConfig(int userId, string configJson)
        {
            // Replaces the whole configJson column on the row whose keyid matches userId and
            // returns the helper's ExecuteNonQuery result.
            const string sql = @"update sys_users set configJson=@configJson where keyid=@keyid";
            return DataBaseCom._db.ExecuteNonQuery(sql, new {configJson, keyid=userId});
        }

        /// <summary>
        /// 更新用户信息
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override int Update(User o)
        {
            // The whole User entity is passed on; which columns get written is decided by the
            // helper, not here.
            return DataBaseCom._db.Update(o);
        }

        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public int UpdatePassword(int userId, string password)
        {
            // The password argument is stored exactly as given, so any transformation of it must
            // happen before this call.
            const string sql = @"update sys_users set password=@password where keyid=@keyid";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { password, keyid = userId });
        }

        /// <summary>
        /// 根据用户获取角色信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public IEnumerable<Role> GetRolesBy(int userId)
        {
            // First reads only the role ids linked to the user; role details come from RoleDal in
            // the next step.
            const string sql = "select roleid from Sys_UserRoles where userid=@userid";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { userid = userId });
            // Filters the full RoleDal list in memory against the ids from dt, and Where is
            // deferred, so the filtering runs when the caller enumerates. Example: rows with
            // roleid 3 and 5 keep only roles whose KeyId is 3 or 5; a user with no rows gets an
            // empty sequence.
            return RoleDal.Instance.GetAll().Where(n => dt.AsEnumerable().Select(r => PublicMethod.GetInt(r[0])).ToArray().Contains(n.KeyId));


        }
        /// <summary>
        /// 根据用户名获取实体
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public User GetUserBy(string userName)
        {
            // A null name becomes empty and each single quote is doubled, so O'Neil is written as
            // O''Neil inside the quoted literal. The first matching user is returned, or null when
            // none matches.
            var r = GetWhere(String.Format(" AND UserName='{0}'", (userName ?? String.Empty).Replace("'", "''"))).FirstOrDefault();
            return r;
        }

        /// <summary>
        /// 将用户添加到指定角色
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roleIds"></param>
        /// <returns></returns>
        public int AddUserTo(int userId, params int[] roleIds)
        {
            // Formats one insert per role id with both integers written into the SQL text, and
            // sends them together as one batch.
            const string s = "insert into Sys_UserRoles (userid,roleid) values({0},{1})";
            var sb = new StringBuilder();
            // Example: userId 7 with roleIds {2,4} produces two lines, values(7,2) and
            // values(7,4).
            foreach (var roleId in roleIds)
            {
                sb.AppendFormat(s, userId, roleId);
                sb.AppendLine();
            }
            // An empty roleIds array leaves the builder empty, so no database call is made and 0
            // is returned.
            if (!String.IsNullOrEmpty(sb.ToString()))
                return DataBaseCom._db.ExecuteNonQuery(sb.ToString());
            return 0;
        }

        /// <summary>
        /// 删除用户的角色信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int DeleteRolesBy(int userId)
        {
            // Removes every Sys_UserRoles row for the user; AddUserTo only inserts, so replacing a
            // user's roles takes this delete followed by AddUserTo.
            return DataBaseCom._db.ExecuteNonQuery("delete sys_userroles where userid=@userid", new {userid = userId});
        }
        #region 更改获取所需设置按钮信息

        /// <summary>
        /// 根据用户获取设备按钮设置
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable GetNavBtnsBy(int userId)
        {
            // Joins each Sys_UserNavBtns row of the user to sys_buttons on btnid, adding ButtonTag
            // beside all its columns; the inner join drops rows whose btnid has no matching
            // button.
            const string sql = "select a.*,b.ButtonTag from Sys_UserNavBtns a join sys_buttons b on a.btnid=b.keyid where a.userid=@userid";
            return DataBaseCom._db.ExecuteDataTable(sql,new { userid = userId });
        }
        #endregion
        #region 更改获取所需设置按钮信息
        /// <summary>
        /// 获取 指纹照片，工卡照片，和用户名
        /// </summary>
        /// <returns></returns>
        public DataTable GetData()
        {
            // Reads four columns for every user with no filter, giving one row per user.
            const string sql = "select KeyId,UserName,FGPhoto,UserCardID from Sys_Users";
            return DataBaseCom._db.ExecuteDataTable(sql);
        }
        #endregion


        #region 清空+设置用户关联的部门
        /// <summary>
        /// 清空用户关联的部门
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public int ClearDepartmentsBy(int userid)
        {
            // Deletes every department link of the user; SetDepartments only inserts, so this is
            // the step that removes the old set.
            const string s = @"delete Sys_Users_Departments where userid=@UserID";
            return DataBaseCom._db.ExecuteNonQuery(s, new { UserID = userid });
        }
        /// <summary>
        /// 设置用户关联的部门
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="deps"></param>
        /// <returns></returns>
        public int SetDepartments(int userid, string deps)
        {
            // Null or empty deps means nothing to insert and returns 0 without touching the
            // database.
            if (String.IsNullOrEmpty(deps)) return 0;
            // Example: "12,15" splits into "12" and "15" and produces two inserts for the same
            // userid; "12," also yields an empty piece, which is inserted as an empty depid.
            var arr = deps.Split(new[] { ',' });
            // depid is written as a quoted string literal while userid is a bare number.
            const string s = @"insert into Sys_Users_Departments (userid,depid) values({0},'{1}') ";
            var sb = new StringBuilder();
            foreach (var i in arr)
            {
                // Single quotes in each piece are doubled so the piece stays inside its literal.
                sb.AppendFormat(s, userid, i.Replace("'", "''"));
                sb.AppendLine();
            }
            if (sb.Length <= 0) return 0;
            return DataBaseCom._db.ExecuteNonQuery(sb.ToString());
        }
        #endregion



        public int GetRoleIDBy(int userId)
        {
            // A null or empty result returns 0; any other text is parsed by Convert.ToInt32, which
            // throws if it is not an integer.
            string r = DataBaseCom._db.ExecuteFiledValue("select RoleID from Sys_UserRoles where UserID=@UserID", new { UserID = userId });
            if (!String.IsNullOrEmpty(r))
                return Convert.ToInt32(r);
            return 0;
        }

        public int GetRoleOperatorIDBy(int userId)
        {
            // The inner select takes the top 1 RoleID for the user and the outer one reads that
            // role's RoleOperatorID; no match or an empty value gives 0.
            string r = DataBaseCom._db.ExecuteFiledValue(@"select RoleOperatorID from Sys_Roles where KeyId =(select top 1 RoleID from Sys_UserRoles where UserID=@UserID)", new { UserID = userId });
            if (!String.IsNullOrEmpty(r))
                return Convert.ToInt32(r);
            return 0;
        }

        /// <summary>
        /// 根据表 的名称 获取对应表是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns>存在则大于0</returns>
        public int GetCountByTableName( string name)
        {
            // sysobjects lists database objects of every kind, so the count covers any object with
            // this name.
            const string sql = @"select COUNT(1) as counts from sysobjects where name=@name";

            // COUNT returns exactly one row, so Rows[0] exists; the value is 0 when nothing
            // matches.
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql, new { name=name }).Rows[0]["counts"]);
        }

        /// <summary>
        /// 新增或更新一条 options里面的数据
        /// </summary>
        /// <returns></returns>
        public int UpdateOptions(String f_option, String f_Value)
        {
            string sql = string.Empty;
            // A count of 0 inserts a new Options row; any other count updates f_Value on every row
            // with that f_option.
            if (this.GetCountByf_option(f_option) == 0)
            {
                sql = @"INSERT INTO options (f_option,f_Value) values(@f_option,@f_Value)";
            }
            else
            {
                sql = @"update Options set f_Value=@f_Value where f_option=@f_option";
            }
            // Null arguments are stored as empty strings on both the insert and the update path.
            return DataBaseCom._db.ExecuteNonQuery(sql, new { f_option = f_option ?? string.Empty, f_Value = f_Value ?? string.Empty });
        }

        /// <summary>
        /// 获取某个配置项的记录数
        /// </summary>
        /// <param name="f_option"></param>
        /// <returns>记录数</returns>
        public int GetCountByf_option(string f_option)
        {
            const string sql = @"select COUNT(1) as counts from Options where f_option=@f_option";

            // COUNT returns one row, so Rows[0] always exists here.
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql, new { f_option = f_option }).Rows[0]["counts"]);
        }
        /// <summary>
        /// 获取请求开门声音是否打开
        /// </summary>
        /// <param name="f_option"></param>
        /// <returns></returns>
        public string GetReqOpenSound(string f_option)
        {
            const string sql = "select TOP 1 f_Value from Options where f_option=@f_option";
            // TOP 1 picks a single f_Value for the option, returned as text.
            return DataBaseCom._db.ExecuteScalar(sql, new { f_option = f_option }).ToString("");
        }

        #region 操作员表

        /// <summary>
        /// 根据开始位置和总记录数获取操作员表数据
        /// </summary>
        /// <param name="pageindex">当前页</param>
        /// <param name="pagesize">每页显示的记录数</param>
        /// <param name="recordcount">总记录数</param>
        /// <param name="where">搜索条件(注意前面不要有and,但每个and前面必须有一个空格)</param>
        /// <returns>当前页数据</returns>
        public BindingCollection<SysUser_Entity> GetJsonData(int pageindex, int pagesize, string where, out int recordcount)
        {

            // Page numbers start at 1: StarNum is the last row number of the page and EndNum the
            // first. Example: pageindex 3 and pagesize 10 give StarNum 30 and EndNum 21, selecting
            // rows 21 to 30.
            var StarNum = (pageindex) * pagesize;//开始位置
            var EndNum = StarNum - pagesize + 1;
            string sqlTotalCount;
            DataTable dt;
            // A nonzero logged-in role limits the list to users in that role and in roles below
            // it; role 0 falls through to the stored-procedure page over vSys_Users.
            if (LoginUtil.roleID != 0)
            {

                // The recursive CTE starts from users holding LoginUtil.roleID, then keeps adding
                // users whose role's RoleOperatorID equals a RoleID already collected, walking
                // down the role tree. The count joins each row to its operator user and appends
                // the caller's where text after 1=1, so that text must begin with a space and AND.
                sqlTotalCount = String.Format(@"with temp_user
                                                    (
                                                    KeyId,UserName,Password,Email,IsAdmin,IsDisabled,TrueName,
                                                    DepartmentId,Mobile,QQ,Remark,AddTime,MenusJson,ConfigJson,UserOperatorID ,
                                                    RoleID,RoleOperatorID
                                                    ) 
                                                    as
                                                    (
                                                    (
                                                    select Sys_Users.KeyId,Sys_Users.UserName,Sys_Users.Password,Sys_Users.Email,Sys_Users.IsAdmin,Sys_Users.IsDisabled,Sys_Users.TrueName,
                                                    Sys_Users.DepartmentId,Sys_Users.Mobile,Sys_Users.QQ,Sys_Users.Remark,Sys_Users.AddTime,Sys_Users.MenusJson,Sys_Users.ConfigJson,Sys_Users.UserOperatorID ,
                                                    Sys_UserRoles.RoleID,Sys_Roles.RoleOperatorID
                                                    from Sys_Users
                                                    inner join Sys_UserRoles on Sys_Users.KeyId=Sys_UserRoles.UserID
                                                    inner join Sys_Roles on Sys_UserRoles.RoleID=Sys_Roles.KeyId
                                                    where Sys_UserRoles.RoleID={1}
                                                    ) 
                                                    union all 
                                                    (
                                                    select Sys_Users.KeyId,Sys_Users.UserName,Sys_Users.Password,Sys_Users.Email,Sys_Users.IsAdmin,Sys_Users.IsDisabled,Sys_Users.TrueName,
                                                    Sys_Users.DepartmentId,Sys_Users.Mobile,Sys_Users.QQ,Sys_Users.Remark,Sys_Users.AddTime,Sys_Users.MenusJson,Sys_Users.ConfigJson,Sys_Users.UserOperatorID ,
                                                    Sys_UserRoles.RoleID,Sys_Roles.RoleOperatorID
                                                    from Sys_Users
                                                    inner join Sys_UserRoles on Sys_Users.KeyId=Sys_UserRoles.UserID
                                                    inner join Sys_Roles on Sys_UserRoles.RoleID=Sys_Roles.KeyId
                                                    inner join temp_user p on Sys_Roles.RoleOperatorID=p.RoleID
                                                    )
                                                    ) 

                                                    select COUNT(*) from (select distinct temp_user.* from temp_user inner join Sys_Users on temp_user.UserOperatorID= Sys_Users.KeyId
                                                    where 1=1 {0}) c", where, LoginUtil.roleID);


                // recordcount is the distinct total across all pages, taken before paging is
                // applied.
                recordcount = Convert.ToInt32(DataBaseCom._db.ExecuteScalar(sqlTotalCount));

                // Same CTE with AllowLockCount added. row_number over KeyId descending numbers the
                // distinct rows, the operator's UserName becomes UserOperatorName, and only rows
                // EndNum through StarNum are kept. Placeholders: {0} where, {1} EndNum, {2}
                // StarNum, {3} role id.
                string sqlRecord = String.Format(@"with temp_user
                (
                KeyId,UserName,Password,Email,IsAdmin,IsDisabled,TrueName,
                DepartmentId,Mobile,QQ,Remark,AddTime,MenusJson,ConfigJson,UserOperatorID ,
                RoleID,RoleOperatorID,AllowLockCount
                ) 
                as
                (
                (
                select Sys_Users.KeyId,Sys_Users.UserName,Sys_Users.Password,Sys_Users.Email,Sys_Users.IsAdmin,Sys_Users.IsDisabled,Sys_Users.TrueName,
                Sys_Users.DepartmentId,Sys_Users.Mobile,Sys_Users.QQ,Sys_Users.Remark,Sys_Users.AddTime,Sys_Users.MenusJson,Sys_Users.ConfigJson,Sys_Users.UserOperatorID ,
                Sys_UserRoles.RoleID,Sys_Roles.RoleOperatorID,Sys_Users.AllowLockCount
                from Sys_Users
                inner join Sys_UserRoles on Sys_Users.KeyId=Sys_UserRoles.UserID
                inner join Sys_Roles on Sys_UserRoles.RoleID=Sys_Roles.KeyId
                where Sys_UserRoles.RoleID={3}
                ) 
                union all 
                (
                select Sys_Users.KeyId,Sys_Users.UserName,Sys_Users.Password,Sys_Users.Email,Sys_Users.IsAdmin,Sys_Users.IsDisabled,Sys_Users.TrueName,
                Sys_Users.DepartmentId,Sys_Users.Mobile,Sys_Users.QQ,Sys_Users.Remark,Sys_Users.AddTime,Sys_Users.MenusJson,Sys_Users.ConfigJson,Sys_Users.UserOperatorID ,
                Sys_UserRoles.RoleID,Sys_Roles.RoleOperatorID,Sys_Users.AllowLockCount
                from Sys_Users
                inner join Sys_UserRoles on Sys_Users.KeyId=Sys_UserRoles.UserID
                inner join Sys_Roles on Sys_UserRoles.RoleID=Sys_Roles.KeyId
                inner join temp_user p on Sys_Roles.RoleOperatorID=p.RoleID
                )
                ) 

                select * from (select row_number() over( order by KeyId desc) tc_rn, t_1.*
                from (select t_0.KeyId,
                        t_0.UserName,
                        t_0.Password,
                        t_0.Email,
                        t_0.IsAdmin,
                        t_0.IsDisabled,
                        t_0.TrueName,
                         t_0.DepartmentId,
                        t_0.Mobile,
                        t_0.QQ,
                        t_0.Remark,
                        t_0.AddTime,
                        t_0.MenusJson,
                        t_0.ConfigJson,
                        t_0.UserOperatorID ,
                        t_0.AllowLockCount,t_0.UserOperatorName, 0 as tc_1
                from (

                select distinct temp_user.*,Sys_Users.UserName as UserOperatorName  from temp_user
                inner join Sys_Users on temp_user.UserOperatorID= Sys_Users.KeyId
                where 1=1 {0}

                ) t_0) t_1) t_2
                where tc_rn between {1} and {2}", where, EndNum, StarNum, LoginUtil.roleID);


                dt = DataBaseCom._db.ExecuteDataTable(sqlRecord);
                // The lazy sequence and a blank SysUser_Entity are passed to
                // DataTableHelper.ToBind, which builds the returned collection.
                IEnumerable<SysUser_Entity> Result = ConvertToTankReadings(dt);
                var o = new SysUser_Entity();
                return DataTableHelper.ToBind(Result, o);
            }




            // Role 0 path: filter, paging and total count are delegated to GetPageWithSp over
            // vSys_Users, which sets recordcount through its out parameter.
            ProcCustomPage pp = new ProcCustomPage("vSys_Users");
            pp.PageIndex = pageindex;
            pp.PageSize = pagesize;
            pp.WhereString = where;

            DataTable dts = UserDal.Instance.GetPageWithSp(pp, out recordcount);

            // Rows from this path must carry the same columns, AllowLockCount and UserOperatorName
            // included, since the converter reads every column by name.
            IEnumerable<SysUser_Entity> Result1 = ConvertToTankReadings(dts);


            var a = new SysUser_Entity();
            return DataTableHelper.ToBind(Result1, a);



        }

        /// <summary>
        /// Maps each row by column name into a SysUser_Entity, and as an iterator it reads rows
        /// only while the result is enumerated. KeyId goes through Convert.ToInt32, which throws on
        /// DBNull; the other columns use extension converters called with "", false or 0. A column
        /// missing from the table throws when its first row is reached.
        /// </summary>
        private IEnumerable<SysUser_Entity> ConvertToTankReadings(DataTable dataTable)
        {
            foreach (DataRow row in dataTable.Rows)
            {
                yield return
                    new SysUser_Entity()
                    {
                        KeyId = Convert.ToInt32(row["KeyId"]),
                        UserName = row["UserName"].ToString(""),
                        PassWord = row["PassWord"].ToString(""),
                        Email = row["Email"].ToString(""),
                        IsAdmin = row["IsAdmin"].ToBool(false),
                        IsDisabled = row["IsDisabled"].ToBool(false),
                        TrueName = row["TrueName"].ToString(""),
                        DepartmentId = row["DepartmentId"].ToInt32(0),
                        Mobile = row["Mobile"].ToString(""),
                        QQ = row["QQ"].ToString(""),
                        Remark = row["Remark"].ToString(""),
                        AddTime = row["AddTime"].ToDateTime(),
                        MenusJson = row["MenusJson"].ToString(""),
                        ConfigJson = row["ConfigJson"].ToString(""),
                        UserOperatorID = row["UserOperatorID"].ToInt32(0),
                        AllowLockCount = row["AllowLockCount"].ToInt32(0),
                        UserOperatorName = row["UserOperatorName"].ToString(""),
                    };
            }
        }

        #endregion
        /// <summary>
        /// 修改用户工卡ID
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="UserCardID"></param>
        /// <returns></returns>
        public int UpdateUserCardID(string userId, string UserCardID)
        {
            // userId is a string here and is sent as the keyid parameter as is.
            const string sql = @"update sys_users set UserCardID=@UserCardID where keyid=@keyid";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { UserCardID, keyid = userId });
        }
        /// <summary>
        /// 修改用户指纹
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="FGPhoto"></param>
        /// <returns></returns>
        public int UpdateUserFGPhoto(string userId, object FGPhoto)
        {
            // The fingerprint value is passed as an object parameter with no conversion in this
            // method.
            const string sql = @"update sys_users set FGPhoto=@FGPhoto where keyid=@keyid";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { FGPhoto, keyid = userId });
        }

        /// <summary>
        /// 删除用户指纹
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int UpdateNULLUserFGPhoto(string userId)
        {
            // Clears the fingerprint by writing SQL null directly instead of a parameter.
            const string sql = @"update sys_users set FGPhoto=null where keyid=@keyid";
            return DataBaseCom._db.ExecuteNonQuery(sql, new {  keyid = userId });
        }

        /// <summary>
        /// 获取用户指纹
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public object GetFGPhoto(string userName)
        {
            // Stays null when no user has this name; otherwise the first row's value is returned
            // unchanged, which is DBNull when that column holds null.
            object o = null;
            const string sql = @"select FGPhoto from sys_users where UserName=@UserName";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { UserName = userName });
            if (dt.Rows.Count > 0)
            {
                o = dt.Rows[0][0];
            }
            return o;
        }
        public string GetUserNameByCardID(string CardID)
        {
            // Returns an empty string when no user has the card id; with several matches the first
            // returned row is used.
            string r = string.Empty;
            const string sql = @"select UserName from sys_users where UserCardID=@UserCardID";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { UserCardID = CardID });
            if (dt.Rows.Count > 0)
            {
                r = dt.Rows[0][0].ToString();
            }
            return r;
        }

        public int GetCountBy(string pwd, string username)
        {
            // Note the parameter order, password before user name; the count is the number of
            // users matching both exactly, 0 when the pair does not match.
            const string sql = @"select COUNT(1) as counts from sys_users where UserName=@UserName and Password=@Password";

            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql, new { UserName = username, Password = pwd }).Rows[0]["counts"]);
        }

        /// <summary>
        /// 根据指纹去用户信息
        /// </summary>
        /// <param name="fgphoto"></param>
        /// <returns></returns>
        public string GetUserNameByFGPhoto(object fgphoto)
        {
            string r = string.Empty;
            // Matches the user by equality on the stored fingerprint value; returns empty when
            // none matches.
            const string sql = @"select UserName from sys_users where FGPhoto=@FGPhoto";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { FGPhoto = fgphoto });
            if (dt.Rows.Count > 0)
            {
                r = dt.Rows[0][0].ToString();
            }
            return r;
        }

        /// <summary>
        /// 根据UserName获取密码
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        public string GetPassword(string UserName)
        {
            string r = string.Empty;
            // Returns the stored Password text for the name, or empty when the name is absent.
            const string sql = @"select Password from sys_users where UserName=@UserName";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { UserName = UserName });
            if (dt.Rows.Count > 0)
            {
                r = dt.Rows[0][0].ToString();
            }
            return r;
        }
        #region 查询所有数据库
        /// <summary>
        /// 查询所有数据库
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataBase()
        {
            // Lists every database on the server from master.dbo.sysdatabases, not only the
            // current one.
            const string sql = @"select * from master.dbo.sysdatabases";
            return DataBaseCom._db.ExecuteDataTable(sql);
        }
        #endregion

        /// <summary>
        /// 判断设备开关忽略门
        /// </summary>
        public bool IsIgnoredDoor(string devSn, string readerId, int userId)
        {
            // Yields one row holding 1 when the device serial, door number and operator together
            // reach an IgnoreDoors entry through DoorList and DeviceList; otherwise no row.
            const string sql = @"SELECT TOP 1 1 FROM DoorList D
INNER JOIN DeviceList DE ON DE.DeviceID=D.DeviceID
INNER JOIN IgnoreDoors I ON I.DoorId=D.DoorID
WHERE DE.DeviceSerialNumber=@devSn AND D.DoorNo=@readerId AND I.OperatorId=@userId";

            // A null devSn is sent as empty text; only a converted result of exactly 1 counts as
            // an ignored door.
            int cnt = DataBaseCom._db.ExecuteScalar(sql, new { devSn = devSn ?? string.Empty, readerId, userId }).ToInt32();

            return cnt == 1;
        }

        /// <summary>
        /// 获取忽略门
        /// </summary>
        public List<int> GetIgnoreDoors(int userId)
        {
            // userId is an int, so it is formatted into the SQL as a plain number.
            string sql = string.Format(@"SELECT DoorId FROM IgnoreDoors WHERE OperatorId={0}", userId);

            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql);

            List<int> list=new List<int>();

            foreach (DataRow row in dt.Rows)
            {
                // Each DoorId goes through its string form before the ToInt32 extension.
                list.Add(row["DoorId"].ToString().ToInt32());
            }

            return list;
        }

        /// <summary>
        /// 设置忽略门
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="doorIds"></param>
        /// <returns></returns>
        public bool SetIgnoreDoors(int userId, List<int> doorIds)
        {
            // Replaces the operator's whole set of ignored doors: delete every existing row, then
            // insert one row per id.
            try
            {
                // The scope groups the delete and the inserts so that, on connections that enlist
                // in it, they commit together; leaving the block without Complete, as when an
                // exception is thrown, rolls the work back.
                using (TransactionScope ts = new TransactionScope())
                {
                    DataBaseCom._db.ExecuteNonQuery(
                        string.Format(@"DELETE IgnoreDoors WHERE OperatorId={0}", userId));

                    // An empty list leaves the operator with no ignored doors. The insert names no
                    // columns, so the values fill the table's columns in order, userId first.
                    foreach (int id in doorIds)
                    {
                        DataBaseCom._db.ExecuteNonQuery(
                            string.Format(@"INSERT INTO IgnoreDoors VALUES({0},{1})", userId, id));
                    }

                    // Complete marks the scope to commit when it is disposed at the end of the
                    // using block.
                    ts.Complete();
                }
                return true;
            }
            catch(Exception ex)
            {
                // Any failure is logged and reported as false instead of being thrown to the
                // caller.
                LogHelper.logger.Error(ex);
                return false;
            }
        }
    }
}
