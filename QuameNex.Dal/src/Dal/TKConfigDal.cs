/*
 * Exposes system configuration rows only through the inherited BaseRepository<TKConfigModel>
 * members, reached via the Instance that SingletonProvider supplies; it adds no queries of its
 * own.
 */
using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    /// <summary>
    /// 系统配置
    /// </summary>    
    public class TKConfigDal : BaseRepository<TKConfigModel>
    {
        public static TKConfigDal Instance { get { return SingletonProvider<TKConfigDal>.Instance; } }
    }
}
