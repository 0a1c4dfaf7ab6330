/*
 * Looks up buttons for menus, either those granted to a role on one menu or all buttons attached
 * to a menu. The second result is converted into a BindingCollection.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;
using System.Collections.Generic;
using QuameNex.Common;
using BindingCollection;
namespace QuameNex.Dal
{
    /// <summary>
    /// 操作按钮数据层
    /// </summary>
    public class QuameNex_ButtonsDal : BaseRepository<QuameNex_ButtonsModel>
    {
        #region 属性
        public static QuameNex_ButtonsDal Instance
        {
            get { return SingletonProvider<QuameNex_ButtonsDal>.Instance; }
        }
        #endregion

        #region 扩展操作

        /// <summary>
        /// 获取角色操作信息
        /// </summary>
        /// <param name="RoleID">角色Id</param>
        /// <param name="MenuID">菜单Id</param>
        /// <returns></returns>
        public IEnumerable<QuameNex_ButtonsModel> GetButtonsByRole(int RoleID, int MenuID)
        {
            // Grant rows are joined to buttons on ButtonID. There is no DISTINCT, so each matching
            // grant row produces one result row.
            string sql = @"select C.* from QuameNex_MenuGrant a,QuameNex_Buttons c where  a.ButtonID= c.KeyId and RoleID=@RoleID and a.MenuID = @MenuID";
            return base.GetList(sql, new { RoleID, MenuID });
        }

        /// <summary>
        /// 根据按钮所属菜单获取菜单下所有的按钮
        /// </summary>
        /// <param name="MenuId"></param>
        /// <returns></returns>
        public BindingCollection<QuameNex_ButtonsModel> GetButtonsByMenuId(string MenuId)
        {
            // The left join keeps every menu-button link. A link whose button row is missing still
            // yields a row, with null button columns.
            string sql = @"select b.* from QuameNex_MenuButtons a left join QuameNex_Buttons b on a.ButtonId = b.KeyId where a.MenuId=@MenuId";
            QuameNex_ButtonsModel _menu = new QuameNex_ButtonsModel();
            return DataTableHelper.ToBind<QuameNex_ButtonsModel>(base.GetList(sql, new { MenuId }), _menu);
        }
        #endregion
    }
}
