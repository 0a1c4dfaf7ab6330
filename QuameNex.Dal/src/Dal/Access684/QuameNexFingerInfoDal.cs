/*
 * Exposes one shared repository instance for QuameNexFingerInfoModel rows, and every data
 * operation comes from BaseRepository.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Access684.Model;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// QuameNexFingerInfoDal DAL类
    /// </summary>
    public class QuameNexFingerInfoDal : BaseRepository<QuameNexFingerInfoModel>
    {
        #region boilerplate

        public static QuameNexFingerInfoDal Instance { get => SingletonProvider<QuameNexFingerInfoDal>.Instance; }

        #endregion
    }
}
