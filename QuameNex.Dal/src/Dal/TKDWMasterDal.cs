/*
 * Holds master records through the inherited repository and adds one update that copies a master's
 * new name onto its detail rows.
 */
using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    public class TKDWMasterDal : BaseRepository<TKDWMasterModel>
    {
        public static TKDWMasterDal Instance { get { return SingletonProvider<TKDWMasterDal>.Instance; } }

        #region---修改

        /// <summary>
        /// 修改通道名称
        /// </summary>
        /// <param name="dwmName"></param>
        /// <param name="dwmid"></param>
        /// <returns></returns>
        public int UpdateTKDWDetail(string dwmName, string dwmid)
        {
            // TKDWDetail keeps its own dwmName column, which the detail select reads as t.dwmName.
            // Renaming a master therefore leaves the detail rows with the old name until this
            // runs; it changes every row with that dwmid.
            string sql = "update TKDWDetail set dwmName=@dwmName where dwmid=@dwmid";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { dwmName, dwmid });
        }

        #endregion
    }
}
