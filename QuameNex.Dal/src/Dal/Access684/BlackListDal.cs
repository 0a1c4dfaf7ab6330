/*
 * Exposes one shared repository instance for BlackListModel rows, with all data access inherited
 * from BaseRepository.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model.Access684;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// BlackListDal DAL类
    /// </summary>
    public class BlackListDal : BaseRepository<BlackListModel>
    {
        #region boilerplate

        public static BlackListDal Instance { get => SingletonProvider<BlackListDal>.Instance; }

        #endregion
    }
}
