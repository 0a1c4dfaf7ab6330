/*
 * Summarizes patrol results per person and card, counting normal and missed checks in either
 * Xundata or XundataX under a caller-built filter.
 */
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class XunDataDal : BaseRepository<XunDataModel>
    {
        public static XunDataDal Instance
        {
            get
            {
                return SingletonProvider<XunDataDal>.Instance;
            }
        }

        public global::System.Data.DataTable GetXunDataSummary(string strWhere) {
            // CASE yields NULL for other states and COUNT skips NULLs, so each column counts only
            // its own state; 3 normal and 1 missed rows give NormalX 3 and NoX 1. strWhere must
            // start with " and".
            string sql = "select EmpName,CardID, count(case when state='正常巡检'then '正常巡检' end) as NormalX ,"+
                                              "count(case when state='漏检'then '漏检' end) as NoX from "+
                                          "(select * from Xundata where 1=1 "+strWhere+")a "+
                                            " Group by EmpName, CardID";

            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        public global::System.Data.DataTable GetXunDataSummaryX(string strWhere)
        {
            // Same summary as GetXunDataSummary, but it reads XundataX.
            string sql = "select EmpName,CardID, count(case when state='正常巡检'then '正常巡检' end) as NormalX ," +
                                              "count(case when state='漏检'then '漏检' end) as NoX from " +
                                          "(select * from XundataX where 1=1 " + strWhere + ")a " +
                                            " Group by EmpName, CardID";

            return DataBaseCom._db.ExecuteDataTable(sql);
        }
    }

}
