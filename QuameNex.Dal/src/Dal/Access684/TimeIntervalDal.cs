/*
 * Stores time interval rules one at a time with InsertIdentityBy and deletes all of a device's
 * rules in one call.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections.Generic;
using QuameNex.Model.Access684;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// TimeIntervalDal DAL类
    /// </summary>
    public class TimeIntervalDal : BaseRepository<TimeIntervalModel>
    {
        #region boilerplate

        public static TimeIntervalDal Instance { get => SingletonProvider<TimeIntervalDal>.Instance; }

        #endregion

        /// <summary>
        /// 保存测试的规则
        /// </summary>
        public void Save(List<TimeIntervalModel> entitys)
        {
            // Items are inserted in list order and this method opens no transaction. An exception
            // therefore stops the loop after the earlier items have already been inserted.
            foreach (var item in entitys)
            {
                try
                {
                    this.InsertIdentityBy(item, "id");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 根据设备编号删除
        /// </summary>
        public int DeleteByDeviceId(int deviceId)
        {
            // The int is placed inside quotes, so the DeviceID column is compared with a string
            // literal.
            return this.DeleteWhere(" and DeviceID='" + deviceId + "'");
        }
    }
}
