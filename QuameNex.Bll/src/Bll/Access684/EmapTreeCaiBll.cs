/*
 * Picks which area tree JSON a user sees, and reports through the ref flag whether it is
 * role-scoped (1) or the full tree (0). Non-admins start from LoginUtil.roleID and walk up through
 * GetRoleOperatorID until a role returns a non-empty tree or the parent lookup returns 0. The walk
 * writes each role it tries into the shared LoginUtil._user.UserOperatorID, so after the call that
 * field holds the last role tried.
 */
using QuameNex.Model;
using QuameNex.Common;
using QuameNex.Dal.Access684;
using QuameNex.Model.Access684;
using QuameNex.Access684.Dal;

namespace QuameNex.Bll.Access684
{
    public class EmapTreeCaiBll
    {
        public static EmapTreeCaiBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<EmapTreeCaiBll>.Instance; }
        }

        /// <summary>
        /// 通过存储过程返回的数据，转成JSON格式， flag 表示角色是否为admin
        /// </summary>
        public string GetMapTreeData(int userid, bool isadmin, ref int flag)
        {
            string resultMessage = string.Empty;
            if (!isadmin) 
            {
                flag = 1;
                // The shared user's UserOperatorID is reset to the login role before the walk
                // starts.
                LoginUtil._user.UserOperatorID = LoginUtil.roleID;
                resultMessage = AreaMapListBll.Instance.GetMapTreegridData(LoginUtil._user.UserOperatorID, isadmin);

                //如果当前角色ID所包含的小地图和树都是为空时，有多种情况
                if (resultMessage == "[]")
                {
                    // For example: role 5 returns "[]", its parent 3 also returns "[]", and the
                    // lookup for 3 returns 0. The loop then breaks with "[]" and the full tree is
                    // used below.
                    while (true)
                    {
                        int roleid = AreaMapListDal.Instance.GetRoleOperatorID(LoginUtil._user.UserOperatorID);
                        if (roleid == 0)
                        {                       //1.这个角色都没有赋相应小地图和树的权限时，则显示菜单的配置数据
                            break;
                        } 
                        LoginUtil._user.UserOperatorID = roleid;                //2.这个角色没有赋现在小地图和树的权限时，则跳转到上级角色中
                        resultMessage = AreaMapListBll.Instance.GetMapTreegridData(LoginUtil._user.UserOperatorID, isadmin);
                        if (resultMessage != "[]")
                        {
                            break;
                        }
                    }

                   //3.如果上面查树都查不到时，则显示整个区域树结构但所有区域菜单按权限来
                    if (resultMessage == "[]")
                    {
                        // The fallback tree is not role-scoped, so flag goes back to 0.
                        flag = 0;
                        resultMessage = AreaMapListAllDal.Instance.GetMapTreegridData();
                    }
               }  
            }
            else
            {
                // Admins skip the role walk and always get the full tree with flag 0.
                flag = 0;
                resultMessage = AreaMapListAllDal.Instance.GetMapTreegridData();
            }
            return resultMessage; 
         } 
    }
}
