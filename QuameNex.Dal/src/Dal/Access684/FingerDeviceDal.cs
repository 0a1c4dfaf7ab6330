using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// FingerDeviceDal DAL类
    /// </summary>
    public class FingerDeviceDal : BaseRepository<FP1DeviceModel>
    {
        #region boilerplate

        /// <summary>
        /// Only the shared instance is added; all data access comes from BaseRepository.
        /// </summary>
        public static FingerDeviceDal Instance { get => SingletonProvider<FingerDeviceDal>.Instance; }

        #endregion
    }
}
