/*
 * Lists the menu and button grants of one role within one group, with the menu and button names
 * attached.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Dal
{
    public class GrantDal : BaseRepository<GrantAllModel>
    {
        public static GrantDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<GrantDal>.Instance; }
        }
        /// <summary>
        /// 查询给个角色权限的表
        /// </summary>
        /// <param name="RoleID"></param>
        /// <param name="GroupID"></param>
        /// <returns></returns>
        public IEnumerable<GrantAllModel> GetListBy(string RoleID, string GroupID)
        {
            // Left joins keep grants whose menu or button row is missing, and ISNULL returns ''
            // for those names instead of NULL. RoleID and GroupID are bound as parameters, and a
            // grant must match both.
            string sql = @"select a.MenuID,a.ButtonID,ISNULL(b.MenuName,'') MenuName,ISNULL(b.MenuEName,'') MenuEName,ISNULL(c.ButtonName,'') ButtonName,isnull(c.ButtonEName,'') ButtonEName from QuameNex_MenuGrant a
left join QuameNex_MenuList b on a.MenuID= b.KeyId left join  QuameNex_Buttons c on a.ButtonID = c.KeyId where RoleID=@RoleID and a.GroupID =@GroupID";
            return base.GetList(sql, new { RoleID = RoleID, GroupID = GroupID });
        }
    }
}
