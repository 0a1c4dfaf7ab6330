/*
 * Supports device registration. GetContrlID proposes the next controller ID from the highest one
 * stored, and GetCountBy reports how many devices already use a MAC address.
 */
using QuameNex.Common.Provider;
using System.Data;
using System;
using System.Linq;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;
using QuameNex.Common;

namespace QuameNex.Dal

{
    public class TKDevListDal : BaseRepository<TKDevListModel>
    {
        public static TKDevListDal Instance { get { return SingletonProvider<TKDevListDal>.Instance; } }

        #region---查询
        /// <summary>
        /// 获取最大的控制器ID
        /// </summary>
        /// <returns></returns>
        public string GetContrlID()
        {
            string contrlID = string.Empty;

            string sql = "select top 1 ContrlID from TKDevList order by ContrlID desc";
            DataTable dtContrlID = DataBaseCom._db.ExecuteDataTable(sql);

            if (dtContrlID.Rows.Count > 0)
            {
                // Takes the highest ContrlID plus one and left-pads it with zeros to three digits.
                // For example, '007' gives '008', while '999' gives '1000' because PadLeft never
                // truncates. An empty table yields '001'.
                if (dtContrlID.Rows[0][0] != null)
                    contrlID = (ConvertHelper.ToInt32(dtContrlID.Rows[0][0].ToString(), 0) + 1).ToString().PadLeft(3, '0');
                else
                    contrlID = "001";
            }
            else
                contrlID = "001";

            return contrlID;
        }

        /// <summary>
        ///根据Mac地址获取设备行数
        /// </summary>        
        /// <param name="MacID">Mac地址</param>
        /// <returns></returns>
        public int GetCountBy(string MacID)
        {

            string sql = "select count(1) counts from TKDevList where MacID = @MacID";
            // count(1) always returns exactly one row, so Rows[0] exists even when no device has
            // this MAC.
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql, new { MacID }).Rows[0]["counts"]);
        }
        #endregion
    }
}
