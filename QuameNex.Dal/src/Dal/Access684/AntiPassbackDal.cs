/*
 * Manages AntiPassback group rows for devices through one shared instance. It hands out the next
 * GroupID, lists a device's rows or returns them as a table, and deletes either by device and
 * group or by group alone. Every query binds its values as parameters.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Access684.Model;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// AntiPassback 反向通道组
    /// </summary>
    public class AntiPassbackDal : BaseRepository<AntiPassbackModel>
    {
        #region boilerplate

        public static AntiPassbackDal Instance { get => SingletonProvider<AntiPassbackDal>.Instance; }

        #endregion

        /// <summary>
        /// 获取最大组ID
        /// </summary>
        public int GetMaxGroupID()
        {
            // Returns one more than the highest GroupID, and IsNull turns an empty table into 1.
            // For example, if the largest GroupID is 7, the result is 8.
            string sql = @"select IsNull(max(GroupID),0)+1 as GroupID from AntiPassback";

            // The scalar is converted through GetInt with 1 as its second argument, which is the
            // same value an empty table yields.
            return Common.PublicMethod.GetInt(DataBaseCom._db.ExecuteFiledValue(sql), 1);
        }

        /// <summary>
        /// 获取设备下所有防闯回信息
        /// </summary>
        public List<AntiPassbackModel> GetAllList(int deviceId)
        {
            var sql = @"select * from AntiPassback where DeviceID=@DeviceID";

            return GetList(sql, new { DeviceID = deviceId }).ToList();
        }

        /// <summary>
        /// 删除防闯回信息
        /// </summary>
        public void Delete(int deviceId, int groupId)
        {
            var sql = @"delete AntiPassback where DeviceID=@DeviceID and GroupID=@GroupID";

            DataBaseCom._db.ExecuteNonQuery(sql, new { DeviceID = deviceId, GroupID = groupId });
        }

        /// <summary>
        /// 删除防闯回信息
        /// </summary>
        public void DeleteBygroupId(int groupId)
        {
            // Removes the group from every device, unlike Delete, which limits the removal to one
            // device.
            var sql = @"delete AntiPassback where GroupID=@GroupID";

            DataBaseCom._db.ExecuteNonQuery(sql, new { GroupID = groupId });
        }

        /// <summary>
        /// 获取防闯回数据表
        /// </summary>
        public System.Data.DataTable GetDataTable(int DeviceID)
        {
            // Reader rows are sorted by ReaderID ascending, so the table always comes back in the
            // same order.
            string sql = @"select GroupID,ReaderID,Direction from AntiPassback where DeviceID=@DeviceID "+
            " order by ReaderID asc";
            return Common.Data.DataBaseCom._db.ExecuteDataTable(sql, new { DeviceID = DeviceID });
        }
    }
}
