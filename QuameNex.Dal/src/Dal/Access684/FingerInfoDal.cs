using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Access684.Model;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// FingerInfoDal DAL类
    /// </summary>
    public class FingerInfoDal : BaseRepository<FingerInfo_ZhiAn>
    {
        #region boilerplate

        /// <summary>
        /// Only the shared instance is added; all data access comes from BaseRepository.
        /// </summary>
        public static FingerInfoDal Instance { get => SingletonProvider<FingerInfoDal>.Instance; }

        #endregion
    }
}
