/*
 * Reads the area tree, either unfiltered or limited to the areas assigned to a role. It also
 * answers two role questions: how many areas a role holds and which RoleOperatorID its Sys_Roles
 * row carries. Role-limited reads join AreaList with Sys_Roles_Area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Dal.TreeModel;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// AreaList_SelectModel DAL类
    /// </summary>
    public class AreaList_SelectDal : BaseRepository<AreaToIpModel>
    {
        #region boilerplate

        public static AreaList_SelectDal Instance { get => SingletonProvider<AreaList_SelectDal>.Instance; }

        #endregion
        /// <summary>
        /// 获取角色分配的区域数量
        /// </summary>
        public int GetRolesAreaBy(int RoleID)
        {
            string sql = @"select COUNT(KeyId) as counts from Sys_Roles_Area where RoleID=@RoleID";

            // COUNT always yields exactly one row, so Rows[0] exists even for a role with no
            // areas, and the result is then 0.
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql, new { @RoleID = RoleID }).Rows[0]["counts"]);
        }

        /// <summary>
        /// 获取子节点数据
        /// </summary>
        /// <returns>列表集合，不返回NULL</returns>
        public IEnumerable<AreaToIpModel> GetChildren(int parentid = 0)
        {
            // The int is formatted straight into the filter, so only a number can appear there.
            // The default 0 selects the areas whose AreaParentID is 0.
            return GetWhere(string.Format(" AND AreaParentID={0}", parentid));
        }

        /// <summary>
        /// 查询区域的节点数据（带权限）
        /// </summary>
        /// <returns>列表集合，不返回NULL</returns>
        public IEnumerable<AreaToIpModel> GetChildren(int RoleID, int AreaParentID)
        {
            // The inner join keeps only the areas that have a Sys_Roles_Area row for this role, so
            // unassigned children are dropped.
            string sql = @"select AreaList.* from AreaList
                            inner join Sys_Roles_Area on AreaList.AreaID=Sys_Roles_Area.AreaID
                            where Sys_Roles_Area.RoleID=@RoleID and AreaList.AreaParentID=@AreaParentID";

            return GetList(sql, new { @RoleID = RoleID, @AreaParentID = AreaParentID });
        }

        /// <summary>
        /// 该方法应由权限管理功放调用
        /// </summary>
        public int GetRoleOperatorID(int RoleID)
        {
            int operatorId = 0;
            string sql = @"select RoleOperatorID from Sys_Roles where KeyId=@RoleID";
            System.Data.DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { @RoleID = RoleID });
            // A missing role leaves the result at 0 instead of reading a row from an empty table.
            if (dt.Rows.Count > 0)
            {
                operatorId = Convert.ToInt32(dt.Rows[0]["RoleOperatorID"]);
            }
            return operatorId;
        }
    }
}
