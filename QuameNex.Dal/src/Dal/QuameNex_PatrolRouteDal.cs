/*
 * Singleton repository for patrol-route records. It adds no queries, so every read and write uses
 * inherited BaseRepository members.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    /// <summary>
    /// 巡查线路数据层
    /// </summary>
    public class QuameNex_PatrolRouteDal : BaseRepository<QuameNex_PatrolRouteModel>
    {
        #region 属性
        public static QuameNex_PatrolRouteDal Instance
        {
            get { return SingletonProvider<QuameNex_PatrolRouteDal>.Instance; }
        }
        #endregion
    }
}
