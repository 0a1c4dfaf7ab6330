/*
 * Singleton repository for patrol-route detail records. It defines no extra queries and relies
 * entirely on the members inherited from BaseRepository.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    /// <summary>
    /// 巡查线路明细数据层
    /// </summary>
    public class QuameNex_PatrolRouteDetailDal : BaseRepository<QuameNex_PatrolRouteDetailModel>
    {
        #region 属性
        public static QuameNex_PatrolRouteDetailDal Instance
        {
            get { return SingletonProvider<QuameNex_PatrolRouteDetailDal>.Instance; }
        }
        #endregion
    }
}
