/*
 * Singleton repository for schedule-date rows. GetPatrolday in QuameNex_ScheduleInfoDal reads the
 * same table through raw SQL.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    /// <summary>
    /// 巡检计划日期数据层
    /// </summary>
    public class QuameNex_ScheduleDateDal : BaseRepository<QuameNex_ScheduleDateModel>
    {
        #region 属性
        public static QuameNex_ScheduleDateDal Instance
        {
            get { return SingletonProvider<QuameNex_ScheduleDateDal>.Instance; }
        }
        #endregion
    }
}
