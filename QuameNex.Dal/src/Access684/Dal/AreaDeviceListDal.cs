/*
 * Repository queries behind the area tree that AreaDeviceListModel.children builds one level at a
 * time. It counts child areas, counts a role's area grants, lists child areas with or without a
 * role filter, and lists an area's devices reshaped as area rows. The model's getter calls these
 * through Instance each time a node's children are read, so each node read costs several queries.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuameNex.Access684.Dal
{
    public class AreaDeviceListDal : BaseRepository<AreaDeviceListModel>
    {
        #region 实例

        public static AreaDeviceListDal Instance
        {
            get { return SingletonProvider<AreaDeviceListDal>.Instance; }
        }
        #endregion

        /// <summary>
        /// Returns a one-row table whose single counts column holds how many areas name AreaID as
        /// parent. Callers read Rows[0]["counts"], and 0 marks a leaf area.
        /// </summary>
        public DataTable GetAreaListByAreaParentID(int AreaID)
        {
            var Sql = @"select COUNT(AreaID) as counts from AreaList where AreaParentID=@AreaID";
            return DataBaseCom._db.ExecuteDataTable(Sql, new { AreaID = AreaID });
        }
        /// <summary>
        /// COUNT always yields one row, so Rows[0] exists. The children getter treats 0 as "this
        /// role has no area restriction".
        /// </summary>
        public int GetRolesAreaBy(int RoleID)
        {
            string Sql = @"select COUNT(KeyId) as counts from Sys_Roles_Area where RoleID=@RoleID";
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(Sql, new { RoleID = RoleID }).Rows[0]["counts"]);
        }
        /// <summary>
        /// Child areas under the given parent with no role filter. The integer parent ID is written
        /// straight into the filter text.
        /// </summary>
        public IEnumerable<AreaDeviceListModel> GetChildrenDevice(int AreaParentID = 0)
        {
            return GetWhere(string.Format(" AND AreaParentID={0}", AreaParentID));

        }

        /// <summary>
        /// Child areas under AreaParentID, limited to those the role is granted through
        /// Sys_Roles_Area.
        /// </summary>
        public IEnumerable<AreaDeviceListModel> GetChildrenDevice(int RoleID, int AreaParentID)
        {
            string Sql = @"select AreaList.* from AreaList
                            inner join Sys_Roles_Area on AreaList.AreaID=Sys_Roles_Area.AreaID
                            where Sys_Roles_Area.RoleID=@RoleID and AreaList.AreaParentID=@AreaParentID";
            return GetList(Sql, new { RoleID = RoleID, AreaParentID = AreaParentID });

        }
        public IEnumerable<AreaDeviceListModel> GetByRole(int RoleID)
        {
            string Sql = @"select AreaList.* from AreaList
                            inner join Sys_Roles_Area on AreaList.AreaID=Sys_Roles_Area.AreaID
                            where Sys_Roles_Area.RoleID=@RoleID";
            return GetList(Sql, new { RoleID = RoleID });

        }
        /// <summary>
        /// Lists an area's devices in AreaDeviceListModel shape: DeviceID becomes AreaID and
        /// DeviceName becomes AreaName. Ids and AreaParentID are both set to 99999, which IsDevice
        /// and the children getter use to recognise device nodes.
        /// </summary>
        public IEnumerable<AreaDeviceListModel> GetChildrenDevice1(int AreaID = 0)
        {
            string Sql = @"select DeviceID as AreaID,DeviceName as AreaName,99999 as Ids,99999 as AreaParentID from DeviceList where AreaID=@AreaID";
            return GetList(Sql, new { AreaID = AreaID });

        }
    }
}
