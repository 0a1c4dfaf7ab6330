/*
 * Returns the detail rows of one schedule, joined to their patrol routes, as a DataTable with
 * day-labelled begin and end times.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
namespace QuameNex.Dal
{
    /// <summary>
    /// 巡检计划明细数据层
    /// </summary>
    public class QuameNex_ScheduleInfoDetailDal : BaseRepository<QuameNex_ScheduleInfoDetailModel>
    {
        #region 属性
        public static QuameNex_ScheduleInfoDetailDal Instance
        {
            get { return SingletonProvider<QuameNex_ScheduleInfoDetailDal>.Instance; }
        }
        #endregion
        #region 操作

        public DataTable GetListBySchedule_ID(string Schedule_ID)
        {
            // A Begin_Day or End_Day of 1 prefixes the time with the next-day label, and any other
            // value uses the same-day label. For example, End_Day 1 with End_Time 06:00 gives the
            // next-day label plus 06:00. The left join keeps details whose route is missing.
            string sql = @"SELECT b.PR_Name, 
                                CASE a.Begin_Day WHEN 1 THEN '第二天 ' + a.Begin_Time ELSE '当天 ' + a.Begin_Time END AS Begin_Time, 
                                CASE a.End_Day WHEN 1 THEN '第二天 ' + a.End_Time ELSE '当天 ' + a.End_Time END AS End_Time, 
                                a.Route_Time, a.Patrol_Count, b.PR_Code, b.PR_Remark
                           FROM QuameNex_ScheduleInfoDetail a LEFT JOIN QuameNex_PatrolRoute b ON a.PR_ID = b.ID
                           WHERE a.Schedule_ID = @Schedule_ID";
            return DataBaseCom._db.ExecuteDataTable(sql, new { Schedule_ID });
        }

        #endregion
    }
}
