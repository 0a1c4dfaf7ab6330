/*
 * Maintains and queries EmpIOData swipe records. It deletes records by id or all at once, pages
 * the entry swipes together with employee and department names, and counts rows and summed in and
 * out totals. Every method runs SQL directly through DataBaseCom._db.
 */
using System;
using System.Data;
using System.Linq;
using QuameNex.Access684.Model;
using QuameNex.Common;

namespace QuameNex.Bll.Access684
{
    public class CountPeopleBll
    {
        public static CountPeopleBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<CountPeopleBll>.Instance; }
        }

        public void Delete(string empIds)
        {
            // Only entries that parse as int are kept, so " 3, x,5" becomes "3,5" before it enters
            // the IN list.
            var ids = string.Join(",", (empIds ?? string.Empty).Split(',')
                .Select(x => x.Trim())
                .Where(x => { int n; return int.TryParse(x, out n); }));
            var sql = string.Format("DELETE EmpIOData WHERE IOID IN({0})", ids);
            DataBaseCom._db.ExecuteNonQuery(sql);
        }

        public void Clear()
        {
            // Deletes every EmpIOData row without a filter.
            var sql = "DELETE EmpIOData";
            DataBaseCom._db.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 分页数据
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <param name="orderField"></param>
        /// <returns></returns>
        public DataTable GetPage(int page, int pageSize, string orderField, string orderType = "desc")
        {
            // Columns carry Chinese display aliases. Because of the IOFlag=1 filter, the CASE
            // always picks INTime here.
            var sql =
                @"SELECT I.IOID,E.EmpName '姓名',I.CardID '卡号',D.DptName '部门',
(CASE IOFlag WHEN 1 THEN INTime ELSE OUTTime END) AS '刷卡时间' FROM 
EmpIOData I INNER JOIN Employee E ON I.EmpID=E.EmpID
INNER JOIN Department D ON D.DptID=E.DptID WHERE IOFlag=1";
            // The sort field and direction go to GetPageTable as given, with "desc" as the default
            // direction.
            return DataBaseCom._db.GetPageTable(sql, page, pageSize, orderField, orderType);
        }

        /// <summary>
        /// 获取当前总数
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            var sql = "SELECT COUNT(1) FROM EmpIOData WHERE IOFlag=1";
            // Counts only entry rows (IOFlag 1), matching the rows GetPage returns.
            return (int) DataBaseCom._db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 获取当天进入总人数
        /// </summary>
        /// <returns></returns>
        public int GetTodayInCount()
        {
            var sql = "SELECT SUM(INCount) FROM EmpIOData";
            var result = DataBaseCom._db.ExecuteScalar(sql);
            // SUM over zero rows gives NULL, which arrives as DBNull, so an empty table returns 0
            // instead of failing the cast.
            if (result == DBNull.Value)
                return 0;
            return (int) result;
        }


        /// <summary>
        /// 获取当天出去总人数
        /// </summary>
        /// <returns></returns>
        public int GetTodayOutCount()
        {
            var sql = "SELECT SUM(OutCount) FROM EmpIOData";
            var result = DataBaseCom._db.ExecuteScalar(sql);
            // SUM over zero rows arrives as DBNull, which is mapped to 0 here as well.
            if (result == DBNull.Value)
                return 0;
            return (int) result;
        }
    }
}
