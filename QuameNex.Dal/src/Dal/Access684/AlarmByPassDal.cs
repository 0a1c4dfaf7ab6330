/*
 * Provides a shared instance for reading and deleting a device's AlarmByPass rows, optionally
 * filtered by event type, and for fetching AntiPassback reader rows as a table. Every method
 * builds SQL with placeholders and binds values through anonymous objects whose property names
 * match the @ names.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Access684.Model;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// AlarmByPassDal DAL类
    /// </summary>
    public class AlarmByPassDal : BaseRepository<AlarmByPassModel>
    {
        #region boilerplate

        /// <summary>
        /// SingletonProvider hands out one instance, so callers share it instead of constructing
        /// their own.
        /// </summary>
        public static AlarmByPassDal Instance { get => SingletonProvider<AlarmByPassDal>.Instance; }

        #endregion

        /// <summary>
        /// 获取设备下所有防闯回信息
        /// </summary>
        public List<AlarmByPassModel> GetAllList(int deviceId)
        {
            var sql = @"select * from AlarmByPass where DeviceID=@DeviceID";

            return GetList(sql, new { DeviceID = deviceId }).ToList();
        }

        /// <summary>
        /// 获取设备下所有防闯回信息
        /// </summary>
        public List<AlarmByPassModel> GetAllList(int deviceId, string code)
        {
            // Narrows the device's rows to those whose EventType equals code, compared as a
            // string.
            var sql = @"select * from AlarmByPass where DeviceID=@DeviceID and EventType = @EventType";

            return GetList(sql, new { DeviceID = deviceId, EventType = code }).ToList();
        }

        /// <summary>
        /// 删除防闯回信息
        /// </summary>
        public void DeleteBy(string deviceId)
        {
            var sql = @"delete AlarmByPass where DeviceID=@DeviceID";

            DataBaseCom._db.ExecuteNonQuery(sql, new { DeviceID = deviceId });
        }

        /// <summary>
        /// 获取防闯回数据表
        /// </summary>
        public System.Data.DataTable GetDataTable(int DeviceID)
        {
            // Rows come back ordered by ReaderID ascending, so readers always appear in the same
            // order.
            string sql = @"select GroupID,ReaderID,Direction from AntiPassback where DeviceID=@DeviceID "+
            " order by ReaderID asc";
            return Common.Data.DataBaseCom._db.ExecuteDataTable(sql, new { DeviceID = DeviceID });
        }
    }
}
