/*
 * Exposes one shared repository instance for EmergeGroup rows, and all of its operations come from
 * BaseRepository.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model.Access684;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// EmergeGroupDal DAL类
    /// </summary>
    public class EmergeGroupDal : BaseRepository<EmergeGroup>
    {
        #region boilerplate

        public static EmergeGroupDal Instance { get => SingletonProvider<EmergeGroupDal>.Instance; }

        #endregion
    }
}
