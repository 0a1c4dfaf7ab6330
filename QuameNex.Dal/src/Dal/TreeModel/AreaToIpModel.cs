/*
 * Maps AreaList rows into an area tree whose children are loaded on each read through AreaToIpDal.
 * Admins always get every child area. For other users, the role's area setting decides whether
 * they get every child or only the children tied to their role operator ID.
 */
using QuameNex.Common.Data;
using QuameNex.Dal.Access684;
using QuameNex.Access684.Dal;
using QuameNex.Model;
using QuameNex.Model.Access684;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuameNex.Dal.TreeModel
{
        [TableName("AreaList")]
        [Description("设备区域表")]
        public class AreaToIpModel
        {
            [Description("区域序号")]
            public int AreaID { get; set; }

            [Description("区域名称")]
            public string AreaName { get; set; }

            [Description("上级区域序号")]
            public int AreaParentID { get; set; }

            [DbField(false)]
            public IEnumerable<AreaToIpModel> children
            {
                get
                {

                    AreaDeviceListDal.Instance.GetAreaListByAreaParentID(AreaID);
                    // For non-admins, the role operator ID comes from the user's KeyId; a
                    // GetRolesAreaBy result of 0 gives the same unfiltered children as an admin.
                    if (!LoginUtil._user.IsAdmin)
                    {
                        if (AreaDeviceListDal.Instance.GetRolesAreaBy(UserDal.Instance.GetRoleOperatorIDBy(LoginUtil._user.KeyId)) == 0)
                        {
                            return AreaToIpDal.Instance.GetChildren(AreaID);
                        }
                        else
                        {
                            return AreaToIpDal.Instance.GetChildren(UserDal.Instance.GetRoleOperatorIDBy(LoginUtil._user.KeyId), AreaID);
                        }
                    }

                    return AreaToIpDal.Instance.GetChildren(AreaID);
                }
            }
        
    }
}
