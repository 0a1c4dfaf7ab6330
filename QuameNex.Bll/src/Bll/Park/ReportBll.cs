/*
 * Builds filtered, paged reports of vehicle entries and of entry/exit records. The same private
 * where-builder is shared by each table method and its count method, so page contents and totals
 * use identical filters. Returned tables get a computed parking-duration column and display
 * headers.
 */
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model.Park;
using System;
using System.Data;

namespace QuameNex.Bll.Park
{
    public class ReportBll
    {
        public static ReportBll Instance { get { return SingletonProvider<ReportBll>.Instance; } }

        public IORecordModel Get(int id)
        {
            return ReportDal.Instance.Get(id);
        }

        /// <summary>
        /// Doubles single quotes so values formatted inside '...' literals stay within them; null
        /// passes through.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetInWhereStr(string parkid, string startTime, string endTime, string carNo)
        {
            // Matches entries for one park whose in_time lies in the inclusive range. Rows with
            // in_Remark '未入场' are excluded. carNo must not be null because it is trimmed here.
            string where = string.Format(" AND R.park_id='{0}' AND R.in_time>='{1}' AND R.in_time<='{2}' AND in_Remark!='未入场'", SqlSafe(parkid), SqlSafe(startTime), SqlSafe(endTime));
            if (!string.IsNullOrEmpty(carNo.Trim()))
            {
                where += string.Format(" AND R.car_number LIKE '%{0}%'", SqlSafe(carNo));
            }

            return where;
        }

        /// <summary>
        /// 进场记录
        /// </summary>
        /// <param name="parkid"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="carNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable GetInTable(string parkid, string startTime, string endTime, string carNo, int pageIndex, int pageSize)
        {
            string where = GetInWhereStr(parkid, startTime, endTime, carNo);

            DataTable dt = ReportDal.Instance.GetInTable(where, pageIndex, pageSize);
            dt.Columns.Remove("nr");
            // Fills 已停时长 from in_time to now, appending each part onto whatever the cell holds.
            // For example, 1 day 2 h 5 min gives "1天2小时5分钟", and exactly 1 day gives "1天0小时",
            // because TotalHours is still at least 1. Under a minute, the cell is left as
            // returned.
            foreach (DataRow row in dt.Rows)
            {
                DateTime inTime = ConvertHelper.ToDateTime(row["in_time"]);
                TimeSpan ts = DateTime.Now - inTime;
                if (ts.TotalDays >= 1)
                {
                    row["已停时长"] = string.Format("{0}天", (int)ts.TotalDays);
                }
                // TotalHours decides whether the part appears, but ts.Hours adds only the hour
                // component, from 0 to 23, since whole days were already written.
                if (ts.TotalHours >= 1)
                {
                    row["已停时长"] += string.Format("{0}小时", ts.Hours);
                }
                if (ts.Minutes >= 1)
                {
                    row["已停时长"] += string.Format("{0}分钟", ts.Minutes);
                }
            }
            // Renaming happens after the loop because the loop reads in_time by its original name.
            dt.Columns["car_number"].ColumnName = "车牌号";
            dt.Columns["park_name"].ColumnName = "车场名称";
            dt.Columns["in_channel"].ColumnName = "入场车道";
            dt.Columns["TypeName"].ColumnName = "车辆类型";
            dt.Columns["in_time"].ColumnName = "入场时间";
            dt.Columns["in_optname"].ColumnName = "操作人";
            dt.Columns["in_Remark"].ColumnName = "备注";
            return dt;
        }

        /// <summary>
        /// 进场记录
        /// </summary>
        /// <param name="parkid"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public int GetInCount(string parkid, string startTime, string endTime, string carNo)
        {
            // Uses the same filter as GetInTable, so the count matches the paged rows.
            string where = GetInWhereStr(parkid, startTime, endTime, carNo);
            return ReportDal.Instance.GetInCount(where);
        }

        private string GetInOutWhereStr(string parkid, string startTime, string endTime, string carNo)
        {
            // A record matches when either its entry or its exit time falls in the range, so a
            // stay that spans the whole range without entering or leaving inside it is not
            // returned.
            string where = string.Format(" AND R.park_id='{0}' AND ((R.in_time>='{1}' AND R.in_time<='{2}') OR (R.out_time>='{3}' AND R.out_time<='{4}'))", SqlSafe(parkid), SqlSafe(startTime), SqlSafe(endTime), SqlSafe(startTime), SqlSafe(endTime));
            if (!string.IsNullOrEmpty(carNo.Trim()))
            {
                where += string.Format(" AND R.car_number LIKE '%{0}%'", SqlSafe(carNo));
            }

            return where;
        }

        /// <summary>
        /// 进出场记录
        /// </summary>
        /// <param name="parkid"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="carNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable GetInOutTable(string parkid, string startTime, string endTime, string carNo, int pageIndex, int pageSize)
        {
            string where = GetInOutWhereStr(parkid, startTime, endTime, carNo);

            DataTable dt = ReportDal.Instance.GetInOutTable(where, pageIndex, pageSize);
            dt.Columns.Remove("nr");
            // Same formatting as the entry report, but measured from in_time to out_time into
            // 停车时长.
            foreach (DataRow row in dt.Rows)
            {
                DateTime inTime = ConvertHelper.ToDateTime(row["in_time"]);
                TimeSpan ts = ConvertHelper.ToDateTime(row["out_time"]) - inTime;
                if (ts.TotalDays >= 1)
                {
                    row["停车时长"] = string.Format("{0}天", (int)ts.TotalDays);
                }
                if (ts.TotalHours >= 1)
                {
                    row["停车时长"] += string.Format("{0}小时", ts.Hours);
                }
                if (ts.Minutes >= 1)
                {
                    row["停车时长"] += string.Format("{0}分钟", ts.Minutes);
                }
            }
            dt.Columns["car_number"].ColumnName = "车牌号";
            dt.Columns["park_name"].ColumnName = "车场名称";
            dt.Columns["in_channel"].ColumnName = "入场车道";
            dt.Columns["TypeName"].ColumnName = "车辆类型";
            dt.Columns["in_time"].ColumnName = "入场时间";
            dt.Columns["in_Remark"].ColumnName = "入场备注";
            dt.Columns["out_time"].ColumnName = "出场时间";
            dt.Columns["out_channel"].ColumnName = "出场车道";

            dt.Columns["out_Remark"].ColumnName = "出场备注";
            return dt;
        }

        /// <summary>
        /// 进出场记录
        /// </summary>
        /// <param name="parkid"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public int GetInOutCount(string parkid, string startTime, string endTime, string carNo)
        {
            // Shares GetInOutWhereStr with GetInOutTable so the totals and pages agree.
            string where = GetInOutWhereStr(parkid, startTime, endTime, carNo);
            return ReportDal.Instance.GetInOutCount(where);
        }

        /// <summary>
        /// 修改入场备注
        /// </summary>
        /// <param name="inRemark"></param>
        /// <param name="channelId"></param>
        public void UpdateInRemark(string inRemark, string channelId)
        {
            ReportDal.Instance.UpdateInRemark(inRemark, channelId);
        }
    }
}
