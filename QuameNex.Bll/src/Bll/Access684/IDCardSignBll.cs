/*
 * Handles Visitor_IDCardSign rows. Reads use raw SQL with a caller-supplied filter, deletes match
 * one ID card number, and inserts go through IDCardSignDal.
 */
using QuameNex.Common.Provider;
using QuameNex.Model.Visitor;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Dal;
using QuameNex.Common;
namespace QuameNex.Bll.Access684
{
    public class IDCardSignBll
    {
        public static IDCardSignBll Instance
        {
            get
            {
                return SingletonProvider<IDCardSignBll>.Instance;
            }
        }
        public List<IDCardSignModel> GetWhere(string where)
        {
            // The always-true 1=1 lets the where fragment begin with " AND ...", and an empty
            // fragment returns every row.
            string sql = string.Format("SELECT * FROM Visitor_IDCardSign WHERE 1=1 {0}", where);
            return DataBaseCom._db.ExecuteReader<IDCardSignModel>(sql).ToList();
        }

        public void Delete(string idCard)
        {
            // Null becomes an empty card number, and each single quote is doubled before the value
            // is quoted.
            string sql = string.Format("DELETE Visitor_IDCardSign WHERE IDCard='{0}'", (idCard ?? string.Empty).Replace("'", "''"));
            DataBaseCom._db.ExecuteNonQuery(sql);
        }

        public void Add(IDCardSignModel mod)
        {
            IDCardSignDal.Instance.InsertNoIdentity(mod);
        }
    }
}
