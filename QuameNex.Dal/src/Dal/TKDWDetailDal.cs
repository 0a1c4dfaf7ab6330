/*
 * Gives TKDWDetailModel rows only the inherited repository members, reached through the Instance
 * that SingletonProvider supplies.
 */
using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    public class TKDWDetailDal : BaseRepository<TKDWDetailModel>
    {
        public static TKDWDetailDal Instance { get { return SingletonProvider<TKDWDetailDal>.Instance; } }
    }
}
