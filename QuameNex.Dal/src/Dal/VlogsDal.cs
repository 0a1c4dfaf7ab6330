/*
 * Accesses system log rows only through the inherited BaseRepository<VlogsModel> members, via the
 * Instance that SingletonProvider supplies.
 */
using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    /// <summary>
    /// 系统日志
    /// </summary>    
    public class VlogsDal : BaseRepository<VlogsModel>
    {
        public static VlogsDal Instance { get { return SingletonProvider<VlogsDal>.Instance; } }
    }
}
