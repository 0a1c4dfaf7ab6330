/*
 * Reads and updates areas in AreaList, and their links to devices in DeviceList and to roles in
 * Sys_Roles_Area. Typed AreaListModel sequences come from the inherited GetWhere and GetList,
 * while DataTables, scalars and row counts come from DataBaseCom._db. Most queries bind values as
 * named parameters from anonymous objects. The methods that take comma-separated device ID strings
 * first pass them through FilterIds, which keeps only integer tokens, and then splice them into an
 * IN list. A shared instance is exposed through Instance, which delegates to SingletonProvider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Access684.Model;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class AreaListDal : QuameNex.Common.Data.BaseRepository<AreaListModel>
    {
        #region 实现单例
        /// <summary>
        /// Returns the object held by SingletonProvider for this type; every repository in this
        /// namespace exposes its own instance the same way.
        /// </summary>
        public static AreaListDal Instance
        {
            get { return SingletonProvider<AreaListDal>.Instance; }
        } 
        #endregion

        /// <summary>
        /// 获取最大区域编号
        /// </summary>
        /// <returns></returns>
        public int GetMaxId()
        {
            string sqlstr = @"SELECT Max(AreaID) FROM AreaList";
            object o = DataBaseCom._db.ExecuteScalar(sqlstr);
            // MAX over an empty table yields one NULL, which arrives as DBNull and is mapped to 0,
            // so callers get 0 when no area exists; any other value is cast straight to int.
            if (o is DBNull) { return 0; }
            return (int)o;
        }

        /// <summary>
        /// The parent ID is an int, so formatting it into the condition text yields only digits and
        /// an optional minus sign; the default 0 returns areas whose AreaParentID is 0.
        /// </summary>
        public IEnumerable<AreaListModel> GetChildren(int AreaParentID = 0)
        {
            return GetWhere(string.Format(" AND AreaParentID={0}", AreaParentID));
        }

        /// <summary>
        /// 通过编号获取对应的数据
        /// </summary>
        /// <param name="AreaID"></param>
        /// <returns></returns>
        public IEnumerable<AreaListModel> GetListBy(int AreaID)
        {
            // The condition is passed as an anonymous object carrying the named value AreaID.
            return GetWhere(new { AreaID });
        }

        /// <summary>
        /// 通过编号获取对应的数据
        /// </summary>
        /// <param name="AreaID"></param>
        /// <param name="AreaParentID"></param>
        /// <returns></returns>
        public IEnumerable<AreaListModel> GetListBy(int AreaID, int AreaParentID)
        {
            // Loads the rows for AreaID first and then filters them in memory on AreaParentID; for
            // example, AreaID 4 with parent 1 yields nothing when area 4 sits under parent 2.
            return GetListBy(AreaID).Where(n => n.AreaParentID == AreaParentID);
        }

        /// <summary>
        /// 通过多个设备ID获取对应的区域数据
        /// </summary>
        /// <param name="DeviceIDs"></param>
        /// <returns></returns>
        public IEnumerable<AreaListModel> GetListByDeviceIDs(string DeviceIDs)
        {
            // Device IDs are reduced to integer tokens before entering the IN list, so "3, 7,x"
            // becomes "3,7"; the outer IN against AreaList returns each matching area once, even
            // when several listed devices share it.
            string sqlstr = @"select * from AreaList where AreaID in (select AreaID from DeviceList where DeviceID in("
                + FilterIds(DeviceIDs) + "))";
            return GetList(sqlstr, new { });
        }

        /// <summary>
        /// 通过多个设备ID获取对应的设备数据
        /// </summary>
        /// <param name="DeviceIDs"></param>
        /// <returns></returns>
        public DataTable GetListByDeviceID(string DeviceIDs)
        {
            // Unlike GetListByDeviceIDs this returns device rows, each with its area's
            // ServerLocalIp; the left join keeps a device whose AreaID has no AreaList row, with
            // ServerLocalIp then NULL.
            string sqlstr = @"select a.*,b.ServerLocalIp from DeviceList a left join AreaList b on a.AreaID = b.AreaID where a.DeviceID in("
                + FilterIds(DeviceIDs) + ")";
            return DataBaseCom._db.ExecuteDataTable(sqlstr);
        }
        /// <summary>
        /// 通过设备ID获取对应的设备数据
        /// </summary>
        /// <param name="DeviceSerialNumber"></param>
        /// <returns></returns>
        public DataTable GetListByDeviceSerialNumber(string DeviceSerialNumber)
        {
            // Same shape as GetListByDeviceID, but matched on one serial number bound as a
            // parameter.
            string sqlstr = @"select a.*,b.ServerLocalIp from DeviceList a left join AreaList b on a.AreaID = b.AreaID where a.DeviceSerialNumber =@DeviceSerialNumber";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceSerialNumber });
        }

        /// <summary>
        /// 通过IP地址获取对应区域数据
        /// </summary>
        /// <param name="ServerLocalIp"></param>
        /// <returns></returns>
        public IEnumerable<AreaListModel> GetListByIP(string ServerLocalIp)
        {
            string sqlstr = @"select * from AreaList where ServerLocalIp =@ServerLocalIp";
            return GetList(sqlstr, new { ServerLocalIp });
        }

        /// <summary>
        /// 通过区域编号获取对应的数据
        /// 参数：AreaID-区域编号
        /// </summary>
        /// <param name="AreaID"></param>
        /// <returns></returns>
        public DataTable GetAreaByID(int AreaID)
        {
            // Counts is a correlated count of DeviceList rows in the same area; an unknown AreaID
            // gives an empty table rather than a row with Counts 0.
            string sqlstr = @"select ServerLocalIp,ServerInternetIp,ServerInternetPort,(select COUNT(DeviceID) from DeviceList where AreaID=@AreaID) as Counts from AreaList 
                                where AreaID=@AreaID";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { AreaID });
        }

        /// <summary>
        /// 更新区域下的设备
        /// </summary>
        /// <param name="OldAreaID"></param>
        /// <param name="NewAreaID"></param>
        /// <returns></returns>
        public int UpdateAreaDev(int OldAreaID, int NewAreaID)
        {
            // Moves every device from OldAreaID to NewAreaID and returns the affected row count,
            // which is 0 when the old area held no devices.
            string sqlstr = @"update DeviceList set AreaID=@NewAreaID where AreaID=@OldAreaID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { NewAreaID, OldAreaID });
        }

        /// <summary>
        /// 通过区域编号获取对应的数据
        /// 参数：AreaID-区域编号
        /// </summary>
        /// <param name="AreaID"></param>
        /// <returns></returns>
        public DataTable GetAreaBy(int AreaID)
        {
            string sqlstr = @"select ServerLocalIp,ServerInternetIp,ServerInternetPort,AreaAddress,AreaContacts,AreaPhone from AreaList where AreaID=@AreaID";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { AreaID });
        }

        /// <summary>
        /// 获取区域名称
        /// </summary>
        /// <param name="DeviceName"></param>
        /// <returns></returns>
        public string GetAreaNameByWhere(string DeviceName)
        {
            // Device names can repeat, so the subquery may match several areas; which AreaName
            // comes back then is decided by ExecuteFiledValue.
            string sqlstr = @"select AreaName from AreaList where AreaID in (select AreaID from DeviceList where DeviceName =@DeviceName)";
            return DataBaseCom._db.ExecuteFiledValue(sqlstr, new { DeviceName });
        }

        /// <summary>
        /// 获取会员的授权区域
        /// </summary>
        /// <param name="RoleID"></param>
        /// <returns></returns>
        public IEnumerable<AreaListModel> GetAreaByFileterList(int RoleID)
        {
            // A role's areas are those listed for it in Sys_Roles_Area; a role with no rows there
            // gets an empty sequence.
            string sqlstr = "select * from AreaList where AreaID in "
                + "(select AreaID from Sys_Roles_Area where RoleID=@RoleID)";
            return GetList(sqlstr, new { RoleID });
        }

        /// <summary>
        /// 只保留逗号分隔的整数编号
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string FilterIds(string ids)
        {
            // Splits on commas, trims each token and keeps those int.TryParse accepts, so "3,
            // a,-2," becomes "3,-2"; null input returns null, and input with no valid token
            // returns an empty string.
            if (ids == null) { return null; }
            return string.Join(",", ids.Split(',').Select(s => s.Trim())
                .Where(s => { int v; return int.TryParse(s, out v); }).ToArray());
        }
    }
}
