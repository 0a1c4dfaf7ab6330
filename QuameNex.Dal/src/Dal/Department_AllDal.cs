/*
 * Reads Department_AllModel rows by parent id and returns the top level as a JSON tree-grid
 * string.
 */
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model;
using System.Collections.Generic;
namespace QuameNex.Dal
{
    public class Department_AllDal : BaseRepository<Department_AllModel>
    {
        public static Department_AllDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<Department_AllDal>.Instance; }
        }
        public IEnumerable<Department_AllModel> GetChildren(int parentid = 0)
        {
            // Because parentid is an int, the appended AND clause holds only digits; the default
            // of 0 selects the top level.
            return base.GetWhere(" AND DptParntID="+parentid);
        }

        public string GetDepartmentTreegridData()
        {
            return JSONhelper.ToJson(Instance.GetChildren());
        }
    }
}
