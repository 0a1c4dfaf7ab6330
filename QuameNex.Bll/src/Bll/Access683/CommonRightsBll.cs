/*
 * Reads CommonRights rows through the shared DataBaseCom._db accessor as a singleton, and supplies
 * an equality comparer that treats two CommonRightsModel rows as equal when their GName values
 * match.
 */
using System.Collections.Generic;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Model.Access683;
using QuameNex.Access684.Bll;
using System.Linq;
namespace QuameNex.Bll.Access683
{
    public class CommonRightsBll
    {
        public static CommonRightsBll Instance
        {
            get
            {
                return SingletonProvider<CommonRightsBll>.Instance;
            }
        }

        /// <summary>
        /// The where text goes to GetAll unchanged, and the result is copied into a new list for
        /// the caller.
        /// </summary>
        public List<CommonRightsModel> GetAll(string where)
        {
            var result = DataBaseCom._db.GetAll<CommonRightsModel>(where);
            return result.ToList();
        }
    }
    public class CommonRightsModelComparer : IEqualityComparer<CommonRightsModel>
    {
        public bool Equals(CommonRightsModel x, CommonRightsModel y)
        {
            return x.GName == y.GName;
        }

        public int GetHashCode(CommonRightsModel obj)
        {
            return obj.GName.ToUpper().GetHashCode();
        }
    }
}
