/*
 * Stores and clears entry/exit records in TKRecordList. AddToTKRecordList first calls GetCount so
 * that an event already logged for the same card, device and time is skipped. It then resolves the
 * department and name through GetDptName and GetEmpName before inserting, so each new event costs
 * three reads and one write. The clear methods remove either the whole table or every record up to
 * a given time.
 */
using QuameNex.Common.Provider;
using System.Data;
using System;
using System.Linq;
using System.Data.SqlClient;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Common;

namespace QuameNex.Dal

{
    /// <summary>
    /// 进出记录
    /// </summary>    
    public class TKRecordListDal : BaseRepository<TKRecordListModel>
    {
        public static TKRecordListDal Instance { get { return SingletonProvider<TKRecordListDal>.Instance; } }

        /// <summary>
        /// 清空进出记录
        /// </summary>
        /// <returns></returns>
        public int ClearTKRecordList()
        {
            // TRUNCATE empties the entire table in one step, with no filter.
            string sql = "truncate table TKRecordList";
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 清空某时间前进出记录
        /// </summary>
        /// <param name="dateFrom">开始时间</param>
        /// <returns></returns>
        public int ClearTKRecordListByDay(string dateFrom)
        {
            string sql = "delete TKRecordList where EventTime <= @dateFrom";
            // Deletes rows whose EventTime is at or before dateFrom, so the boundary is inclusive;
            // a null dateFrom is sent as an empty string.
            return DataBaseCom._db.ExecuteNonQuery(sql, new { dateFrom = dateFrom ?? string.Empty });
        }

        /// <summary>
        /// 根据卡号获取部门名称，查不到为临时卡
        /// </summary>
        /// <param name="CardID">卡号</param>
        /// <returns></returns>
        public string GetDptName(string CardID)
        {
            string dptName = string.Empty;

            // One card number is checked against all four card columns, so it is bound four times
            // under separate parameter names; the first matching employee's DptName is used.
            string sql = "select DptName from Employee where CardID=@CardID or CardID2=@CardID2 or CardID3=@CardID3 or CardID4=@CardID4 ";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { CardID, CardID2 = CardID, CardID3 = CardID, CardID4 = CardID });

            if (dt.Rows.Count > 0)
            {
                dptName = dt.Rows[0][0].ToString();
            }
            else
            {
                // No employee holds the card, so it is labelled 临时卡, meaning temporary card.
                dptName = "临时卡";
            }
            return dptName;
        }

        /// <summary>
        /// 根据卡号获取人员姓名，查不到为临时卡
        /// </summary>
        /// <param name="CardID">卡号</param>
        /// <returns></returns>
        public string GetEmpName(string CardID)
        {
            string empName = string.Empty;

            // Same lookup as GetDptName, but it returns EmpName and has the same temporary-card
            // fallback.
            string sql = "select EmpName from Employee where CardID=@CardID or CardID2=@CardID2 or CardID3=@CardID3 or CardID4=@CardID4 ";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { CardID, CardID2 = CardID, CardID3 = CardID, CardID4 = CardID });

            if (dt.Rows.Count > 0)
            {
                empName = dt.Rows[0][0].ToString();
            }
            else
            {
                empName = "临时卡";
            }
            return empName;
        }

        /// <summary>
        /// 根据卡号、设备和时间获取记录行数
        /// </summary>
        /// <returns></returns>
        public int GetCount(string CardID, string DevID, string EventTime)
        {
            string sql = "select COUNT(1) as counts from TKRecordList where CardID=@CardID and DevID=@DevID and EventTime=@EventTime";
            // COUNT always returns one row, so Rows[0] exists; the match must be exact on all
            // three values, including the EventTime text.
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql, new { CardID, DevID, EventTime }).Rows[0]["counts"]);
        }

        /// <summary>
        /// 添加进出记录(已存在则不添加)
        /// </summary>
        /// <returns></returns>
        public int AddToTKRecordList(string CardID, string DevID, string DevName, string EventType, string EventTime, string EventName)
        {
            // For example, if card 123 at device 5 at this EventTime is already stored, GetCount
            // returns 1 and the method returns 0 without any lookup or insert.
            if (GetCount(CardID, DevID, EventTime) == 0)
            {
                string dptName = GetDptName(CardID);
                string empName = GetEmpName(CardID);

                string sql = "insert into TKRecordList (CardID,DptName,EmpName,DevID,DevName,EventType,EventTime,EventName) values(@CardID,@DptName,@EmpName,@DevID,@DevName,@EventType,@EventTime,@EventName)";

                if (!string.IsNullOrEmpty(sql))
                {
                    // Null DevName, EventType and EventName are stored as empty strings, while
                    // CardID, DevID and EventTime are passed as given; the insert's result is
                    // returned.
                    return DataBaseCom._db.ExecuteNonQuery(sql, new
                    {
                        CardID,
                        DptName = dptName,
                        EmpName = empName,
                        DevID,
                        DevName = DevName ?? string.Empty,
                        EventType = EventType ?? string.Empty,
                        EventTime,
                        EventName = EventName ?? string.Empty
                    });
                }
            }
            return 0;
        }
    }
}
