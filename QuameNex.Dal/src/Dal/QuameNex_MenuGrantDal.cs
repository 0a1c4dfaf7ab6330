/*
 * Singleton repository for menu-grant rows. It adds a count of the grants a role holds within one
 * menu group.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using System;
using QuameNex.Common.Data;
using QuameNex.Common;
namespace QuameNex.Dal
{
    /// <summary>
    /// 菜单权限数据层
    /// </summary>
    public class QuameNex_MenuGrantDal : BaseRepository<QuameNex_MenuGrantModel>
    {
        #region 属性

        public static QuameNex_MenuGrantDal Instance
        {
            get { return SingletonProvider<QuameNex_MenuGrantDal>.Instance; }
        }


        public int GetCountBy(int RoleID, string GroupID)
        {
            string sql = "select COUNT(1) as counts from QuameNex_MenuGrant where RoleID=@RoleID and GroupID=@GroupID";
            // COUNT always returns one row, so Rows[0] exists even when nothing matches and the
            // result is 0.
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql, new { RoleID, GroupID }).Rows[0]["counts"]);
        }
        #endregion
    }
}
