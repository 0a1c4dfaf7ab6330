/*
 * Gives TKDHDetailModel rows only the inherited repository members, reached through the Instance
 * that SingletonProvider supplies.
 */
using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    public class TKDHDetailDal : BaseRepository<TKDHDetailModel>
    {
        public static TKDHDetailDal Instance { get { return SingletonProvider<TKDHDetailDal>.Instance; } }
    }
}
