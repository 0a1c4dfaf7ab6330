/*
 * Reads menu entries for a group or a role. GetListByGroupID filters by the logged-in user: admins
 * get every status-1 menu in the group, and others get only the menus granted to their role. The
 * role overloads read directly from the grant table joined to menus.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using System.Collections.Generic;
using QuameNex.Common.Data;

namespace QuameNex.Dal
{
    /// <summary>
    /// 菜单管理数据层
    /// </summary>
    public class QuameNex_MenuListDal : BaseRepository<QuameNex_MenuListModel>
    {
        #region 属性
        public static QuameNex_MenuListDal Instance
        {
            get { return SingletonProvider<QuameNex_MenuListDal>.Instance; }
        }
        #endregion

        #region 扩展操作

        public IEnumerable<QuameNex_MenuListModel> GetListByGroupID(int GroupID)
        {
            string strWhere = string.Empty;
            // RoleID is sent on every call but is used only when this subquery is appended for
            // non-admins.
            if (!LoginUtil._user.IsAdmin)
            {
                strWhere += " and KeyId in (select MenuID from QuameNex_MenuGrant where RoleID =@RoleID) ";
            }
            string sql = @"select * from QuameNex_MenuList where GroupID=@GroupID and status = 1" + strWhere;
           
            return base.GetList(sql, new { GroupID, RoleID = LoginUtil.roleID });
        }

        public IEnumerable<QuameNex_MenuListModel> GetMenuListByRole(int RoleID)
        {
            // DISTINCT is needed because a role can hold several grant rows for one menu, since
            // the grant table also carries ButtonID.
            string sql = @"select distinct C.* from QuameNex_MenuGrant a,QuameNex_MenuList c where  a.MenuID= c.KeyId and RoleID=@RoleID";
            return base.GetList(sql, new { RoleID });
        }

        public IEnumerable<QuameNex_MenuListModel> GetMenuListByRole(string RoleID,string GroupID)
        {
            string sql = @"select C.* from QuameNex_MenuGrant a,QuameNex_MenuList c where  a.MenuID= c.KeyId and RoleID=@RoleID and a.GroupID =@GroupID";
            return base.GetList(sql, new { RoleID, GroupID });
        }

        public IEnumerable<QuameNex_MenuListModel> GetListBy(string RoleID, string GroupID)
        {
            // ISNULL turns missing names into empty strings. A grant whose menu row is gone still
            // yields a row, with empty names and a null KeyId.
            string sql = @"select distinct b.KeyId,ISNULL(b.MenuName,'') MenuName,ISNULL(b.MenuEName,'') MenuEName from QuameNex_MenuGrant a
            left join QuameNex_MenuList b on a.MenuID= b.KeyId  where RoleID=@RoleID and a.GroupID =@GroupID";
            return base.GetList(sql, new { RoleID, GroupID });
        }
        #endregion
    }
}
