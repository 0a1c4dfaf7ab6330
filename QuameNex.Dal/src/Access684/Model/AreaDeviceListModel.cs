/*
 * Row model for AreaList that doubles as a tree node. Every read of children queries
 * AreaDeviceListDal for the next level. Areas yield child areas, filtered by the logged-in user's
 * role when that role has area grants. Leaf areas yield their devices, which come back with
 * AreaParentID 99999 and report IsDevice true.
 */
using QuameNex.Common.Data;
using QuameNex.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuameNex.Access684.Model
{
    [TableName("AreaList")]
    [Description("设备区域表")]
    public class AreaDeviceListModel
    {
        /// <summary>
        /// 区域序号
        /// </summary>
        [Description("区域序号")]
        public int AreaID { get; set; }
        /// <summary>
        /// 区域名
        /// </summary>
        [Description("区域名称")]
        public string AreaName { get; set; }
        /// <summary>
        /// 上级区域序编号
        /// </summary>
        [Description("上级区域序号")]
        public int AreaParentID { get; set; }
        /// <summary>
        /// 服务器IP
        /// </summary>
        public string ServerLocalIp { get; set; }
        /// <summary>
        /// 节点类型
        /// </summary>
        public int NodeType { get; set; }

        /// <summary>
        /// GetChildrenDevice1 sets this to 99999 on device rows. The children getter loads devices
        /// only when Ids is 0.
        /// </summary>
        [Description("Ids")]
        public int Ids { get; set; }

        [DbField(false)]
        public IEnumerable<AreaDeviceListModel> children
        {
            get
            {
                // An area with no child areas and Ids 0 returns its devices. A device row has Ids
                // 99999, so it falls through to the 99999 check below and gets null.
                if (System.Convert.ToInt32(Dal.AreaDeviceListDal.Instance.GetAreaListByAreaParentID(AreaID).Rows[0]["counts"])==0 && Ids==0)
                {
                    return Dal.AreaDeviceListDal.Instance.GetChildrenDevice1(AreaID);
                }
                else
                {
                    if (AreaParentID != 99999)
                    {
                        // UserOperatorID is passed as the role ID. Non-admins whose ID has no
                        // Sys_Roles_Area rows see all child areas; with any rows they see only
                        // granted areas. Admins see all child areas.
                        if (!LoginUtil._user.IsAdmin)
                        {
                            if (Dal.AreaDeviceListDal.Instance.GetRolesAreaBy(LoginUtil._user.UserOperatorID) == 0)
                            {
                                return Dal.AreaDeviceListDal.Instance.GetChildrenDevice(AreaID);
                            }
                            else
                            {
                                return Dal.AreaDeviceListDal.Instance.GetChildrenDevice(LoginUtil._user.UserOperatorID, AreaID);
                            }
                        }
                        else
                        {
                            return Dal.AreaDeviceListDal.Instance.GetChildrenDevice(AreaID);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// 是否设备
        /// </summary>
        [DbField(false)]
        public bool IsDevice
        {
            get
            {
                return AreaParentID == 99999;
            }
        }
    }
}
