/*
 * Reads department rows through the inherited repository, either the direct children of one parent
 * id or only the departments a role or a user is linked to. The permission queries combine role
 * links and user links with UNION, so a department reachable both ways is returned once.
 * GetDepartmentTreegridData turns the children of parent 0 into JSON.
 */
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace QuameNex.Dal
{
    public class Department_SelectDal : BaseRepository<Department_SelectModel>
    {
        #region 属性
        /// <summary>
        /// Shared instance from SingletonProvider; callers use this instead of creating the class.
        /// </summary>
        public static Department_SelectDal Instance
        {
            get { return SingletonProvider<Department_SelectDal>.Instance; }
        }
        #endregion

        #region 
        public IEnumerable<Department_SelectModel> GetChildren(int parentid = 0)
        {
            // The int is formatted into the extra filter that GetWhere appends. The default of 0
            // returns the rows whose DptParntID is 0.
            return base.GetWhere(string.Format(" AND DptParntID={0}", parentid));
        }
        /// <summary>
        /// 权限
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="RoleId"></param>
        /// <param name="DptParntID"></param>
        /// <returns></returns>
        public IEnumerable<Department_SelectModel> GetChildren(int UserID, int RoleId, int DptParntID)
        {
            // UNION, not UNION ALL, removes duplicates, so a child linked to both the role and the
            // user appears once. Both halves are limited to the same DptParntID.
            string sql = @"select Department.* from Department
                            inner join Sys_Roles_Departments on Department.DptID=Sys_Roles_Departments.depId
                            where Sys_Roles_Departments.roleId=@RoleId and Department.DptParntID=@DptParntID
                            union 
                            select Department.* from Department
                            inner join Sys_Users_Departments on Department.DptID=Sys_Users_Departments.DepID
                            where Sys_Users_Departments.UserID=@UserID and Department.DptParntID=@DptParntID";
            return base.GetList(sql, new
            {
                UserID = UserID,
                RoleId = RoleId,
                DptParntID = DptParntID,
            });
        }

        public IEnumerable<Department_SelectModel> GetByPerm(int UserID, int RoleId)
        {
            // This is the same union as the three-argument GetChildren without the parent filter,
            // so it returns linked departments under any parent.
            string sql = @"select Department.* from Department
                            inner join Sys_Roles_Departments on Department.DptID=Sys_Roles_Departments.depId
                            where Sys_Roles_Departments.roleId=@RoleId
                            union 
                            select Department.* from Department
                            inner join Sys_Users_Departments on Department.DptID=Sys_Users_Departments.DepID
                            where Sys_Users_Departments.UserID=@UserID";
            return base.GetList(sql, new {UserID = UserID,RoleId = RoleId});
        }
        /// <summary>
        /// 根据角色查找角色编码
        /// </summary>
        /// <param name="RoleID">角色ID</param>
        /// <returns>编码</returns>
        public int GetRoleOperatorID(int RoleID)
        {
            int a = 0;
            string sql = "select RoleOperatorID from Sys_Roles where KeyId=@RoleID";
            DataTable stro = DataBaseCom._db.ExecuteDataTable(sql, new { RoleID });
            // When no role has this KeyId the method returns 0. Only the first matching row is
            // read.
            if (stro.Rows.Count > 0)
            {
                a = Convert.ToInt32(stro.Rows[0]["RoleOperatorID"]);
            }
            return a;
        }

        public string GetDepartmentTreegridData()
        {
             // Only the direct children of 0 are serialised, not deeper levels.
             return JSONhelper.ToJson(Department_SelectDal.Instance.GetChildren(0));
        }
        #endregion
    }
}
