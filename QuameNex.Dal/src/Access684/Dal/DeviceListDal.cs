/*
 * Reads the DeviceList table, alone or joined to door, area and role-area tables, returning models
 * through the inherited GetWhere and GetList or DataTables through _db. GetDeviceList has a side
 * effect: it walks the login's role chain and stores the role it stops at in LoginUtil._user
 * before querying. Comma-separated ID strings are rebuilt by ToIdList before going into an IN
 * list. The single-value lookups turn a missing row or a failed query into a fixed fallback value.
 */
namespace QuameNex.Access684.Dal
{
    using QuameNex.Access684.Model;
    using QuameNex.Common.Data;
    using QuameNex.Common.Provider;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using QuameNex.Dal.Access684;
    using QuameNex.Common;
    using QuameNex.Model;

    public class DeviceListDal : BaseRepository<DeviceListModel>
    {
        #region 单例实体
        public static DeviceListDal Instance { get { return SingletonProvider<DeviceListDal>.Instance; } }
        #endregion

        public IEnumerable<DeviceListModel> GetChildren(int AreaParentID = 0)
        {
            // Filters on DeviceID greater than the argument, not on a parent area; the default 0
            // returns every device with a positive ID.
            return GetWhere(string.Format(" AND DeviceID>{0}", AreaParentID));
        }

        public IEnumerable<DeviceListModel> GetDataByAreaID(int AreaID = 0)
        {
            return GetWhere(string.Format(" AND AreaID={0}", AreaID));
        }

        public IEnumerable<DeviceListModel> GetChildrenArea(int RoleID)
        {
            // A role with no rows in Sys_Roles_Area yields an empty sequence.
            string strSql = @"select * from DeviceList
                            where AreaID in (select AreaID from Sys_Roles_Area where RoleID=@RoleID)";
            return GetList(strSql, new { RoleID = RoleID });
        }

        public DataTable GetDeviceInfoBy(string SN, string ReaderID)
        {
            // The door test sits in the LEFT JOIN's ON clause, so a known device without that door
            // still returns one row with null door columns, while an unknown serial number returns
            // an empty table.
            string strSql = @"select e.DoorType,e.DeviceName,d.doorname,d.videoip1,d.videoipchannel1,e.DeviceID,d.DoorID,
                            e.DeviceMac,e.DeviceIP,e.DeviceVersion,c.AreaName, d.ISReqConfirm,d.BtnRtConfirmEnable,d.MultiCardIntervalSec,e.PermServiceCtrlFuncEnable
                           from Devicelist e left join Doorlist d
                           on e.deviceID=d.deviceid and  d.doorNo = @ReaderID
                           left join AreaList c on e.AreaID = c.AreaID
                           where e.DeviceSerialNumber = @SN";
            return _db.ExecuteDataTable(strSql, new { ReaderID = ReaderID, SN = SN });
        }

        public DataTable GetDeviceSerialNumberBy(int DeviceID)
        {
            string strSql = @"select DeviceSerialNumber from DeviceList where DeviceID=@DeviceID";
            return _db.ExecuteDataTable(strSql, new { DeviceID = DeviceID });
        }

        public DataTable GetAdjustClockModeBy(int DeviceID)
        {
            string strSql = @"select * from DeviceList
                            where DeviceID=@DeviceID";
            return _db.ExecuteDataTable(strSql, new { DeviceID = DeviceID });
        }

        public DataTable GetDatatable()
        {
            string strSql = @"select * from DeviceList";
            return _db.ExecuteDataTable(strSql);
        }

        public int GetDoorTypeBy(int DeviceID)
        {
            // Returns the stored DoorType, 0 when no device has this ID, or -1 when the query or
            // conversion fails, for example on a NULL DoorType, since Convert.ToInt32 throws on
            // DBNull.
            try
            {
                int DoorType = 0;
                string strSql = @"select DoorType from DeviceList where DeviceID=@DeviceID";
                DataTable dt = _db.ExecuteDataTable(strSql, new { DeviceID = DeviceID });
                if (dt.Rows.Count > 0)
                {
                    DoorType = Convert.ToInt32(dt.Rows[0][0]);
                }
                return DoorType;
            }
            catch
            {
                return -1;
            }
        }

        public IEnumerable<DeviceListModel> GetDeviceList(string searchDevice)
        {
            #region AreaID权限统新
            string Wheres = string.Empty;
            // Each call restarts from LoginUtil.roleID; afterwards UserOperatorID holds the role
            // whose areas were used, or the last role reached.
            LoginUtil._user.UserOperatorID = LoginUtil.roleID;
            if (AreaDeviceListDal.Instance.GetRolesAreaBy(LoginUtil._user.UserOperatorID) > 0)
            {
                Wheres = $" where AreaID in (select AreaID from Sys_Roles_Area where RoleID={ LoginUtil._user.UserOperatorID})";
            }
            else
            {
                // GetRoleOperatorID gives the next role up, and 0 ends the walk with Wheres empty,
                // so all devices are listed. Example: role 5 has no areas and its next role 2 has
                // some, so the query filters on RoleID=2.
                while (true)
                {

                    int Opertor = AreaList_SelectDal.Instance.GetRoleOperatorID(LoginUtil._user.UserOperatorID);
                    if (Opertor == 0) break;
                    LoginUtil._user.UserOperatorID = Opertor;
                    if (AreaDeviceListDal.Instance.GetRolesAreaBy(LoginUtil._user.UserOperatorID) > 0)
                    {
                        Wheres = $" where AreaID in (select AreaID from Sys_Roles_Area where RoleID={ LoginUtil._user.UserOperatorID})";
                        break;
                    }
                }
            }
            #endregion
            var strSql = "select DeviceID,DeviceName from DeviceList " + Wheres;
            if (string.IsNullOrWhiteSpace(searchDevice))
            { }
            else
            {
                var wheresDevice = " where DeviceName like @searchDevice";
                if (!string.IsNullOrWhiteSpace(Wheres))
                { wheresDevice = " and DeviceName like @searchDevice"; }
                strSql = "select DeviceID,DeviceName from DeviceList " + Wheres + wheresDevice;
            }
            // The pattern is bound even when the SQL has no @searchDevice; searchDevice gate
            // becomes %gate%, matching any name that contains it.
            return GetList(strSql, new { searchDevice = "%" + searchDevice + "%" });
        }
        /// <summary>
        /// 根据IP获取设备
        /// </summary>
        /// <param name="ServerLocalIp"></param>
        /// <returns></returns>
        public DataTable GetDeviceInfo(string ServerLocalIp)
        {
            string strSql = @"select a.* from DeviceList a left join AreaList b on a.AreaID = b.AreaID where ServerLocalIp=@ServerLocalIp";
            return _db.ExecuteDataTable(strSql, new { ServerLocalIp = ServerLocalIp });
        }
        /// <summary>
        /// 根据IP获取设备
        /// </summary>
        /// <param name="ServerLocalIp"></param>
        /// <returns></returns>
        public DataTable GetDeviceInfo(string ServerLocalIp, string DeviceID)
        {
            // DeviceID is a comma-separated list rebuilt by ToIdList; null or empty input throws
            // FormatException there rather than returning no rows.
            string strSql = @"select a.* from DeviceList a left join AreaList b on a.AreaID = b.AreaID where ServerLocalIp=@ServerLocalIp and DeviceID in (" + ToIdList(DeviceID) + ")";
            return _db.ExecuteDataTable(strSql, new { ServerLocalIp = ServerLocalIp });
        }
        public string GetDeviceName(int DeviceID)
        {
            // An empty result covers both an unknown ID and a failed query.
            string result = string.Empty;
            try
            {
                string strSql = @"select DeviceName from DeviceList where DeviceID=@DeviceID";
                DataTable dt = _db.ExecuteDataTable(strSql, new { DeviceID = DeviceID });
                if (dt.Rows.Count > 0)
                {
                    result = ConvertHelper.ToString(dt.Rows[0][0], "");
                }
                return result;
            }
            catch
            {
                return result;
            }
        }
        public string GetDeviceID(string DeviceSerialNumber)
        {
            string result = string.Empty;
            try
            {
                string strSql = @"select DeviceID from DeviceList where DeviceSerialNumber=@DeviceSerialNumber";
                DataTable dt = _db.ExecuteDataTable(strSql, new { DeviceSerialNumber = DeviceSerialNumber });
                if (dt.Rows.Count > 0)
                {
                    result = ConvertHelper.ToString(dt.Rows[0][0], "");
                }
                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Each comma-separated item is trimmed of spaces and single quotes, parsed as a long in
        /// the invariant culture and written back, so " 5,'07' ,-2" becomes "5,7,-2". A non-integer
        /// item, including the single empty item that null or empty input produces, throws
        /// FormatException, and values beyond the long range throw OverflowException.
        /// </summary>
        private static string ToIdList(string ids)
        {
            var list = new List<string>();
            foreach (var item in (ids ?? string.Empty).Split(','))
            {
                list.Add(long.Parse(item.Trim().Trim('\''), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(",", list);
        }
    }
}
