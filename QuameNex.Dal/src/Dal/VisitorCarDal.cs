/*
 * Reads, counts, pages and deletes Park_VisitorCar rows, with park details joined from
 * Park_ParkList. GetCount and GetTable share one caller-built where fragment, so a page and its
 * total match. Ids are ints formatted straight into the SQL text.
 */
using QuameNex.Common.Data;
using QuameNex.Model.Park;
using System;
using System.Data;
using System.Linq;

namespace QuameNex.Dal
{
    public class VisitorCarDal : BaseRepository<VisitorCarModel>
    {
        public static VisitorCarDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<VisitorCarDal>.Instance; }
        }

        /// <summary>
        /// 获取实体对象
        /// </summary>
        /// <param name="id"></param>
        public VisitorCarModel Get(int id)
        {
            string sql = String.Format("SELECT * FROM Park_VisitorCar WHERE Id={0}", id);
            // FirstOrDefault gives null when no row has this Id.
            return DataBaseCom._db.ExecuteReader<VisitorCarModel>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 获取记录集合数量
        /// </summary>
        public int GetCount(string where)
        {
            // where follows WHERE 1=1 unchanged, so it must be empty or start with AND; aliases C
            // and P are available.
            string sql = String.Format(@"SELECT COUNT(1) FROM Park_VisitorCar C
INNER JOIN Park_ParkList P ON C.ParkId=P.parkid WHERE 1=1 {0}", where);
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 获取记录集合数据DataTable
        /// </summary>
        public DataTable GetTable(string where, int pageIndex, int pageSize)
        {
            // An IsSended of 1 maps to one label and any other value, NULL included, maps to the
            // other.
            string sql = string.Format(@"(SELECT C.Id,C.CarNo,C.ParkId,P.ukey,P.park_name,C.VisitorName,C.VisitorPhone,
C.SignTime,C.StartTime,C.EndTime,(CASE IsSended WHEN 1 THEN '已推送' ELSE '未推送' END) IsSended
FROM Park_VisitorCar C INNER JOIN Park_ParkList P ON C.ParkId=P.parkid WHERE 1=1 {0})a", where);
            // Rows are numbered by a.ID descending; pageIndex 1 with pageSize 50 keeps nr 1 to 50,
            // and pageIndex 0 keeps none.
            string strSql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", sql, pageIndex, pageSize, "a.ID", "Desc");
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        /// <param name="id"></param>
        public void Delete(int id)
        {
            // An Id that matches no row deletes nothing.
            string sql = String.Format("DELETE Park_VisitorCar WHERE Id={0}", id);
            DataBaseCom._db.ExecuteNonQuery(sql, null);
        }
    }
}
