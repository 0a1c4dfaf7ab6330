/*
 * Manages which buttons belong to a menu. Reads depend on the logged-in user: admins see every
 * linked button, and others see only the buttons their role is granted on that menu. Saving
 * replaces the whole set by deleting the existing links and then inserting one row per id.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using System.Collections.Generic;
using QuameNex.Common.Data;
using QuameNex.Common;
namespace QuameNex.Dal
{
    /// <summary>
    /// 菜单按钮数据层
    /// </summary>
    public class QuameNex_MenuButtonsDal : BaseRepository<QuameNex_MenuButtonsModel>
    {
        #region 属性
        public static QuameNex_MenuButtonsDal Instance
        {
            get { return SingletonProvider<QuameNex_MenuButtonsDal>.Instance; }
        }
        #endregion

        #region 扩展操作

        /// <summary>
        /// 根据菜单查询已有的按钮
        /// </summary>
        /// <param name="MenuID"></param>
        /// <returns></returns>
        public IEnumerable<QuameNex_MenuButtonsModel> GetListByMenuID(int MenuID)
        {
            string strWhere = string.Empty;
            // LoginUtil supplies the current user. RoleID is always passed as a parameter, but the
            // SQL uses it only when this clause is added.
            if (!LoginUtil._user.IsAdmin)
            {
                strWhere += " and ButtonId in (select ButtonId from QuameNex_MenuGrant where RoleID =@RoleID and MenuID=@MenuID) ";
            }
            string sql = @"select * from QuameNex_MenuButtons where MenuID=@MenuID " + strWhere + " order by ButtonId";
            return base.GetList(sql, new { MenuID, RoleID = LoginUtil.roleID });
        }
        /// <summary>
        /// 保存菜单拥有按钮
        /// </summary>
        /// <param name="list"></param>
        /// <param name="menuID"></param>
        /// <returns></returns>
        public int MenuAddButton(List<string> list, string menuID)
        {
            // Deleting first makes the save a full replacement. An empty list leaves the menu with
            // no buttons and returns 0.
            DataBaseCom._db.ExecuteNonQuery(@"delete QuameNex_MenuButtons where menuID=@menuID", new {  menuID });
            int count = 0;
            foreach (string li in list)
            {
                // count sums the affected rows. For example, three ids that each insert one row
                // return 3.
                count += DataBaseCom._db.ExecuteNonQuery("insert into QuameNex_MenuButtons(menuid,buttonid) values (@menuID,@buttonID)", new { menuID, buttonID = li });
            }
            return count;
        }
        #endregion
    }
}
