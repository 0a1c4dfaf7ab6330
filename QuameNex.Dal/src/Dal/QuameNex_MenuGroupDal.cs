/*
 * Reads menu groups, either all groups with status 1 in SortNum order or the groups reached
 * through a role's grant rows. It also counts a role's grant rows joined to groups.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using System.Collections.Generic;
using System;
using QuameNex.Common.Data;
using QuameNex.Common;
namespace QuameNex.Dal
{
    /// <summary>
    /// 菜单分组数据层
    /// </summary>
    public class QuameNex_MenuGroupDal : BaseRepository<QuameNex_MenuGroupModel>
    {
        #region 属性
        public static QuameNex_MenuGroupDal Instance
        {
            get { return SingletonProvider<QuameNex_MenuGroupDal>.Instance; }
        }
        /// <summary>
        /// 获取所有菜单组
        /// </summary>
        /// <returns></returns>
        public IEnumerable<QuameNex_MenuGroupModel> GetAllBy()
        {
            // The empty anonymous object supplies no parameters because the query needs none.
            string sql = "select * from QuameNex_MenuGroup where status =1 order by SortNum" ;
            return base.GetList(sql, new { });
        }

        public IEnumerable<QuameNex_MenuGroupModel> GetAllBy(int RoleID)
        {
            // The b.status filter in WHERE drops grant rows with no matching group. Without
            // DISTINCT, a group appears once per grant row.
            string sql = @"select b.* from QuameNex_MenuGrant a left join QuameNex_MenuGroup b on a.GroupID = b.KeyID where b.status =1 and a.RoleID=@RoleID";
            return base.GetList(sql, new { RoleID });
        }

        public IEnumerable<QuameNex_MenuGroupModel> GetByRole(string RoleID)
        {
            // DISTINCT over three columns collapses the many grant rows of a group into one row,
            // so only KeyId and the two names are filled in.
            string sql = @"select distinct b.KeyId,b.MenuGroupName,b.MenuGroupEName from QuameNex_MenuGrant a left join QuameNex_MenuGroup b on a.GroupID = b.KeyId  where RoleID=@RoleID";
            return base.GetList(sql, new { RoleID });
        }

        public int GetCountByRole(string RoleID)
        {
            // This counts grant rows, not distinct groups, and it includes grants whose group row
            // is missing.
            string sql = "select COUNT(1) as counts from QuameNex_MenuGrant a left join QuameNex_MenuGroup b on a.GroupID = b.KeyId  where RoleID=@RoleID";
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql, new { RoleID }).Rows[0]["counts"]);
        }
        #endregion
    }
}
