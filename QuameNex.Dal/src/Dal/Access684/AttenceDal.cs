/*
 * Replaces one month's rows in AttenceHoliday with a new list inside a single transaction. The
 * list is loaded into a temporary table on one connection, and a MERGE then inserts the new Ids
 * and deletes the old ones in that month's Id range.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using QuameNex.Model.Report;
using System.Data.SqlClient;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// Attence DAL类
    /// </summary>
    public class AttenceDal : BaseRepository<AttenceHoliday>
    {
        #region boilerplate

        public static AttenceDal Instance { get => SingletonProvider<AttenceDal>.Instance; }

        #endregion

        /// <summary>
        /// 保存节假日设置
        /// </summary>
        public void Save(int yearMonth, List<AttenceHoliday> newHolidays)
        {
            // For example, yearMonth 202403 gives a from of 20240301 and a to of 20240331; day 31
            // is used as the end for every month.
            int from = yearMonth * 100 + 1;
            int to = yearMonth * 100 + 31;

            string tempIds = "CREATE TABLE #TEMP(Id INT,HolidayDate CHAR(10));";
            // Ids found only in #TEMP are inserted, and target rows inside the range that are
            // missing from #TEMP are deleted. Ids present in both are left unchanged.
            string mergeTable = string.Format(@"MERGE INTO AttenceHoliday T USING #TEMP S ON T.Id=S.Id
WHEN NOT MATCHED THEN INSERT VALUES(S.Id, S.HolidayDate)
WHEN NOT MATCHED BY SOURCE AND T.Id BETWEEN {0} AND {1} THEN DELETE; ", from, to);

            SqlServerDatabase db = (SqlServerDatabase)DataBaseCom._db;

            using (TransactionScope ts = new TransactionScope())
            {
                // A #TEMP table belongs to the connection that created it, so the create, the
                // inserts and the MERGE must all run on this one connection.
                using (var conn = db.GetConnection())
                {
                    conn.Open();
                    db.ExecuteNonQuery(tempIds, conn);
                    foreach (var holiday in newHolidays)
                    {
                        // Single quotes in the date text are doubled so the value stays inside its
                        // literal.
                        string sql = string.Format("INSERT INTO #TEMP VALUES({0},'{1}')", holiday.Id, (holiday.HolidayDate + "").Replace("'", "''"));
                        db.ExecuteNonQuery(sql, conn);
                    }
                    db.ExecuteNonQuery(mergeTable, conn);
                    ts.Complete();
                }
            }
        }
    }
}
