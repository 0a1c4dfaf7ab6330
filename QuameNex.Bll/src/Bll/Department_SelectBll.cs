/*
 * Supplies department data for selection lists. Admins get every department, either from root 0 as
 * JSON or from GetAll as models. Other users get only the departments Department_SelectDal allows
 * for their user id and role.
 */
using System.Collections.Generic;
using QuameNex.Model;
using QuameNex.Dal;
using QuameNex.Common;
using QuameNex.Common.Provider;

namespace QuameNex.Bll
{
	public class Department_SelectBll
	{
		public static Department_SelectBll Instance
		{
			get { return SingletonProvider<Department_SelectBll>.Instance; }
		}
        /// <summary>
        /// 获取部门Json
        /// </summary>
        /// <returns></returns>
        public string GetDepartmentTreegridData()
        {
            return JSONhelper.ToJson(Department_SelectDal.Instance.GetChildren(0));
        }
        /// <summary>
        /// 根据权限获取部门
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="isadmin"></param>
        /// <returns></returns>
        public string GetDepartmentTreegridData(int userid, int roleid, bool isadmin)
        {
            string json = string.Empty;
            // Non-admins are filtered by the role the caller passes in, starting at root 0.
            if (!isadmin)
            {
                json = JSONhelper.ToJson(Department_SelectDal.Instance.GetChildren(userid, roleid, 0));
            }
            else
            {
                json = JSONhelper.ToJson(Department_SelectDal.Instance.GetChildren( 0));
            }//返回部门数据
            return json;
        }

        #region 数据操作
        public IEnumerable<Department_SelectModel> GetByPerm(bool isAdmin, int userId)
        {
            if (isAdmin) return Department_SelectDal.Instance.GetAll();
            else {
                // Unlike the JSON method, this looks up the role from the user id itself before
                // filtering.
                int rolId = UserDal.Instance.GetRoleIDBy(userId);
                return Department_SelectDal.Instance.GetByPerm(userId, rolId);
            }
        }
        #endregion
    }

}
