/*
 * Reads PhoneRecord rows for one employee whose CreateDate lies between two dates given as text.
 */
using System;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
namespace QuameNex.Dal.Visitor
{
    public class PhoneRecordDal : BaseRepository<QuameNex.Model.Visitor.PhoneRecordModel>
    {
        public static PhoneRecordDal Instance
        {
            get
            {
                return SingletonProvider<PhoneRecordDal>.Instance;
            }
        }

        public DataTable GetData(int empID, string beginDate, string endDate)
        {
            // Both bounds are inclusive; an endDate without a time converts to midnight, so later
            // records on that day are left out.
            var sql = string.Format("select * from PhoneRecord where EmpID = {0} and CreateDate >= '{1}' and CreateDate <='{2}'",empID,(beginDate ?? "").Replace("'", "''"),(endDate ?? "").Replace("'", "''"));
            return DataBaseCom._db.ExecuteDataTable(sql);
        }
    }
}
