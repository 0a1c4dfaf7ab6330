/*
 * Serves vehicle in and out records: one record's images, a count and a page of cars still in the
 * park, and a count and a page of all records joined to park and car type. A car counts as still
 * in when its out_time is NULL or empty. UpdateInRemark finds the newest entry on a channel within
 * the last five minutes and sets its entry remark.
 */
using QuameNex.Model.Park;
using System;
using System.Linq;
using QuameNex.Common.Data;
using System.Data;

namespace QuameNex.Dal
{
    public class ReportDal : BaseRepository<IORecordModel>
    {
        public static ReportDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<ReportDal>.Instance; }
        }

        /// <summary>
        /// 获取车辆出入图片
        /// </summary>
        /// <param name="id"></param>
        public IORecordModel Get(int id)
        {
            // Reads only the park id, the plate and the two image columns; other fields stay
            // unset.
            string sql = String.Format("SELECT park_id,car_number,in_image,out_image FROM Park_InOutRecord WHERE Id={0}", id);
            return DataBaseCom._db.ExecuteReader<IORecordModel>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 获取在场车辆记录集合数量
        /// </summary>
        public int GetInCount(string where)
        {
            // Counts distinct plates, so a car with several open records counts once, matching
            // GetInTable's one row per plate; where can use R, P and T.
            string sql = String.Format(@"SELECT COUNT(1) FROM(SELECT DISTINCT R.car_number FROM Park_InOutRecord R INNER JOIN Park_ParkList P ON P.parkid=R.park_id 
INNER JOIN Park_CarType T ON T.CarType=R.car_type WHERE (R.out_time IS NULL OR R.out_time='') {0}) a", where);
            return (int)DataBaseCom._db.ExecuteScalar(sql);

        }

        /// <summary>
        /// 获取在场车辆数据DataTable
        /// </summary>
        public DataTable GetInTable(string where, int pageIndex, int pageSize)
        {
            // TR keeps the highest Id among each plate's open records, so every car appears once
            // with its latest entry. The where fragment goes inside TR, where only alias R exists,
            // so a fragment shared with GetInCount must use R only. The duration column is
            // returned empty.
            string sql = string.Format(@"(SELECT R.Id,R.car_number,P.park_name,R.in_channel,T.TypeName,R.in_time,'' 已停时长,R.in_optname,R.in_Remark
FROM(SELECT car_number,MAX(Id) Id FROM Park_InOutRecord R WHERE (R.out_time IS NULL OR R.out_time='') {0} GROUP BY car_number) TR
INNER JOIN Park_InOutRecord R ON R.Id=TR.Id
INNER JOIN Park_ParkList P ON P.parkid=R.park_id 
INNER JOIN Park_CarType T ON T.CarType=R.car_type)a", where);
            // Rows are ordered by Id descending; page 3 of size 20 keeps nr 41 to 60.
            string strSql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", sql, pageIndex, pageSize, "Id", "Desc");
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 获取车辆出入记录集合数量
        /// </summary>
        public int GetInOutCount(string where)
        {
            // where can use aliases R, P and T and must be empty or start with AND.
            string sql = String.Format(@"SELECT COUNT(1) FROM Park_InOutRecord R INNER JOIN Park_ParkList P ON P.parkid=R.park_id INNER JOIN Park_CarType T ON T.CarType=R.car_type WHERE 1=1 {0}", where);
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 获取车辆出入数据DataTable
        /// </summary>
        public DataTable GetInOutTable(string where, int pageIndex, int pageSize)
        {
            string sql = string.Format(@"(SELECT R.Id,R.car_number,P.park_name,R.in_time,R.in_channel,R.in_Remark,R.out_time,R.out_channel,'' 停车时长,T.TypeName,R.out_Remark
FROM Park_InOutRecord R INNER JOIN Park_ParkList P ON P.parkid=R.park_id INNER JOIN Park_CarType T ON T.CarType=R.car_type WHERE 1=1 {0})a", where);
            string strSql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", sql, pageIndex, pageSize, "Id", "Desc");
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 更新入车记录入口备注
        /// </summary>
        /// <param name="inRemark"></param>
        /// <param name="channelId"></param>
        public void UpdateInRemark(string inRemark, string channelId)
        {
            DateTime dt = DateTime.Now;
            // Looks back five minutes: at 10:07:30 local time, the cutoff is 10:02:30.
            dt = dt.AddMinutes(-5);
            string time = dt.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = "SELECT Id FROM Park_InOutRecord WHERE in_channel_id=@channelId AND in_time>=@time ORDER BY Id DESC";
            // ExecuteScalar takes the first Id of the descending list, which is the newest entry
            // on that channel within the window.
            object idObj = DataBaseCom._db.ExecuteScalar(sql, new { channelId = channelId ?? string.Empty, time = time });
            // When no entry falls in the window, no record is changed.
            if (idObj == null || idObj == DBNull.Value) return;
            int id = (int)idObj;
            // The remark has its quotes doubled before it goes into the SET fragment, and a null
            // remark becomes empty.
            this.UpdateFields("Park_InOutRecord", string.Format("in_Remark='{0}'", (inRemark ?? string.Empty).Replace("'", "''")), string.Format(" AND Id={0}", id));
        }
    }
}
