/*
 * Reads and maintains Week plan rows: it proposes the next WeekCode, lists plans with the flagged
 * ones first and clears the IsDefault flag.
 */
using System;
using System.Linq;
using QuameNex.Common.Data;
using QuameNex.Access684.Model;
using System.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class WeekDal : BaseRepository<WeekModel>
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static WeekDal Instance
        {
            get { return SingletonProvider<WeekDal>.Instance; }
        }

        /// <summary>
        /// 获取最大编码
        /// </summary>
        /// <returns></returns>
        public int GetMaxWeekCode()
        {
            // Returns the WeekCode of the highest WeekID plus one, not the highest code plus one;
            // an empty table gives 1, and any exception gives -1.
            try
            {
                int WeekCode = 0;
                string strSql = "select top 1 WeekCode from [Week] order by WeekID desc";
                DataTable dt = DataBaseCom._db.ExecuteDataTable(strSql);
                if (dt.Rows.Count > 0)
                {
                    WeekCode = Convert.ToInt32(dt.Rows[0][0]);
                }
                return WeekCode + 1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// 获取周计划列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetWeekList()
        {
            // Plans flagged IsDefault sort first.
            string strSql = @"select * from Week order by IsDefault desc";
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        public int UpdateOrderData(int WeekID)
        {
            // Leaves the given plan's flag unchanged and sets every other plan's flag to 0.
            string strsql = @"update Week set IsDefault=0 where WeekID!=@WeekID";
            return DataBaseCom._db.ExecuteNonQuery(strsql, new { WeekID });
        }
    }
}
