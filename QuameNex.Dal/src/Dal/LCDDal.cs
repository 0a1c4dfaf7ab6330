/*
 * Counts and pages LCD devices along with their channel and park names.
 */
using QuameNex.Model.Park;
using System;
using System.Linq;
using QuameNex.Common.Data;
using System.Data;

namespace QuameNex.Dal
{
    public class LCDDal : BaseRepository<LCDModel>
    {
        public static LCDDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<LCDDal>.Instance; }
        }

        /// <summary>
        /// 获取记录集合数量
        /// </summary>
        public int GetCount(string where)
        {
            // The table is counted without an alias, so the shared where fragment must use plain
            // column names that are valid here as well as in GetTable.
            string sql = String.Format(@"SELECT COUNT(1) FROM Park_LCDDev WHERE 1=1 {0}", where);
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 获取记录集合数据DataTable
        /// </summary>
        public DataTable GetTable(string where, int pageIndex, int pageSize)
        {
            // Left joins keep devices that have no channel, or whose channel has no park, with
            // null names.
            string sql = string.Format(@"(SELECT D.ID,D.Name,D.IP,D.Port,D.NetMask,D.MAC,D.DevVer,P.park_name,C.channelname,D.Location,D.CreateTime
FROM Park_LCDDev D LEFT JOIN Park_Channel C ON C.channelid=D.ChannelId
LEFT JOIN Park_ParkList P ON C.ParkId=P.parkid WHERE 1=1 {0})a", where);
            // Rows are ordered by a.ID descending; page 2 of size 10 keeps nr 11 to 20.
            string strSql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", sql, pageIndex, pageSize, "a.ID", "Desc");
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }
    }
}
