/*
 * Reads and maintains Holiday plan rows: it proposes the next HolidayCode, reads and clears the
 * IsDefault flag, and lists all plans with the flagged ones first.
 */
using System;
using System.Linq;
using System.Data;
using QuameNex.Common.Data;
using QuameNex.Access684.Model;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class HolidayDal : BaseRepository<HolidayModel>
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static HolidayDal Instance
        {
            get { return SingletonProvider<HolidayDal>.Instance; }
        }

        /// <summary>
        /// 获取最大节假日编件
        /// </summary>
        /// <returns></returns>
        public int GetMaxHolidayCode()
        {
            // The code is taken from the row with the highest HolidayID, not the highest
            // HolidayCode, and then incremented: a last-inserted code of 7 gives 8, and an empty
            // table gives 1. Any exception, including a NULL HolidayCode that Convert.ToInt32
            // rejects, returns -1, which callers must treat as a failure.
            try
            {
                int HolidayCode = 0;
                string strSql = "select top 1 HolidayCode from Holiday order by HolidayID desc";
                DataTable dt = DataBaseCom._db.ExecuteDataTable(strSql);
                if (dt.Rows.Count > 0)
                {
                    HolidayCode = Convert.ToInt32(dt.Rows[0][0]);
                }
                return HolidayCode + 1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// 获取是否是系统默认的
        /// </summary>
        /// <returns></returns>
        public int GetIsDefaultByID(int ID)
        {
            // No matching row and any error both return 0, so they look the same as a non-default
            // plan.
            try
            {
                int isDefault = 0;
                string strSql = "select IsDefault from Holiday where HolidayID=" + ID + "";
                DataTable dt = DataBaseCom._db.ExecuteDataTable(strSql);
                if (dt.Rows.Count > 0)
                {
                    isDefault = Convert.ToInt32(dt.Rows[0][0]);
                }
                return isDefault;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取节假日设置
        /// </summary>
        /// <returns></returns>
        public DataTable GetHolidayList()
        {
            string strSql = @"select * from Holiday order by IsDefault desc";
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        public int UpdateOrderData(int holidayID)
        {
            // Sets the flag to 0 on every other plan and leaves this plan's flag as it is; setting
            // it to 1 has to be done separately.
            string strsql = @"update Holiday set IsDefault=0 where holidayID!=@holidayID";
            return DataBaseCom._db.ExecuteNonQuery(strsql, new { holidayID });
        }
    }
}
