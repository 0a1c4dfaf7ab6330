/*
 * Queries temporary door authorizations in EmpDutyDay joined to DoorList and Employee. It can
 * return a plain table, a numbered page with a matching count, whether a card holds a duty
 * covering today, and whether a new duty overlaps an existing one for the same employee and door.
 * Filters and sort terms are formatted into the SQL text, so each where string must begin with AND
 * to follow the 1=1 seed.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Access684.Model;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// EmpDutyDayDal DAL类
    /// 临时授权（门岗授权）的数据访问操作
    /// </summary>
    public class EmpDutyDayDal : BaseRepository<EmpDutyDayMode>
    {
        #region boilerplate

        public static EmpDutyDayDal Instance { get => SingletonProvider<EmpDutyDayDal>.Instance; }

        #endregion

        //临时授权查询
        public System.Data.DataTable GetEmpDuty(string where)
        {
            // An empty where returns every joined row. The inner joins drop duties that have no
            // matching door or employee row.
            string strSql = string.Format(@"SELECT DD.StartDate,DD.EndDate,DL.DoorName,E.EmpNo,E.EmpName FROM EmpDutyDay DD
INNER JOIN DoorList DL ON DD.Doorid=DL.DoorID
INNER JOIN Employee E ON E.EmpID=DD.Empid where 1=1 {0}", where);

            var dt = QuameNex.Common.Data.DataBaseCom._db.ExecuteDataTable(strSql);

            return dt;
        }

        /// <summary>
        /// 查询，同时返回人员姓名和门名称
        /// </summary>
        /// <returns>列表集合，不返回NULL</returns>
        public IEnumerable<EmpDutyMode> GetPage(int page, int pageSize, string where, string orderField, string orderType)
        {
            string strSql = string.Format(@"SELECT DD.*,DL.DoorName,E.EmpNo,E.EmpName FROM EmpDutyDay DD
INNER JOIN DoorList DL ON DD.Doorid=DL.DoorID
INNER JOIN Employee E ON E.EmpID=DD.Empid where 1=1 {0}", where);

            // ROW_NUMBER numbers the sorted rows, and the range then picks one page. For example,
            // page 3 with pageSize 20 keeps nr 41 through 60.
            string realsql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from ({0}) a)                            
                    select *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", strSql, page, pageSize, orderField, orderType);

            return Common.Data.DataBaseCom._db.ExecuteReader<EmpDutyMode>(realsql, null);
        }

        public int Count(string where)
        {
            // Uses the same joins and filter as GetPage, so the total matches the rows that paging
            // can reach.
            string strSql = string.Format(@"SELECT COUNT(*) FROM EmpDutyDay DD
INNER JOIN DoorList DL ON DD.Doorid=DL.DoorID
INNER JOIN Employee E ON E.EmpID=DD.Empid where 1=1 {0}", where);

            return (int)Common.Data.DataBaseCom._db.ExecuteScalar(strSql);
        }

        public bool IsInDuty(string cardID)
        {
            #region 已改
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            var safeCardID = (cardID ?? string.Empty).Replace("'", "''");
            // A match on any of the four card columns counts. Today is passed as yyyy-MM-dd text,
            // so only duties that start on or before today and end on or after today are counted.
            string strSql = string.Format(@"SELECT COUNT(*) FROM Employee E 
INNER JOIN EmpDutyDay D ON E.EmpID=D.Empid
WHERE (E.CardID='{0}' OR E.CardID2='{1}' OR E.CardID3='{2}' OR E.CARDID4='{3}')
AND D.StartDate<='{4}' AND D.EndDate>='{5}'", safeCardID, safeCardID, safeCardID, safeCardID, today, today); 
            #endregion

            return (int)Common.Data.DataBaseCom._db.ExecuteScalar(strSql) > 0;
        }

        //验证时间冲突
        public bool IsConflicted(EmpDutyDayMode mod)
        {
            // Any of four cases counts as a clash: an existing duty spans the new start, spans the
            // new end, starts inside the new range, or ends inside it. For example, if the new
            // duty runs from the 5th to the 10th, an existing duty from the 8th to the 12th
            // matches the second and third tests.
            string strSql = string.Format(@"SELECT COUNT(*) FROM EmpDutyDay WHERE Empid={0} AND Doorid={1} 
	AND ((StartDate<='{2}' AND EndDate>='{3}') OR (StartDate<='{4}' AND EndDate>='{5}')
		OR (StartDate>='{6}' AND StartDate<='{7}') OR (EndDate>='{8}' AND EndDate<='{9}'))",
                          mod.Empid, mod.Doorid,
                          mod.StartDate, mod.StartDate,
                          mod.EndDate, mod.EndDate,
                          mod.StartDate, mod.EndDate,
                          mod.StartDate, mod.EndDate);

            return (int)Common.Data.DataBaseCom._db.ExecuteScalar(strSql) > 0;
        }
    }
}
