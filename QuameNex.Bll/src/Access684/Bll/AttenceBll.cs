/*
 * A thin pass-through for holiday data. GetAll materializes the DAL's holidays into a List, and
 * Save hands the yearMonth value and the new holiday list to AttenceDal unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal.Access684;
using QuameNex.Model.Report;

namespace QuameNex.Access684.Bll
{
    public class AttenceBll
    {
        #region 实例

        public static AttenceBll Instance { get { return SingletonProvider<AttenceBll>.Instance; } }

        #endregion

        /// <summary>
        /// 获取所有节假日数据
        /// </summary>
        /// <returns></returns>
        public List<AttenceHoliday> GetAll()
        {
            return AttenceDal.Instance.GetAll().ToList();
        }

        /// <summary>
        /// 保存节假日数据
        /// </summary>
        /// <param name="yearMonth">年月</param>
        /// <param name="newHolidays">新节假日数据</param>
        public void Save(int yearMonth, List<AttenceHoliday> newHolidays)
        {
            // Nothing is validated here; how the month's existing holidays are handled is left to
            // the DAL.
            AttenceDal.Instance.Save(yearMonth, newHolidays);
        }
    }
}
