namespace QuameNex.Access684.Dal
{
    using QuameNex.Access684.Model;
    using QuameNex.Common.Data;
    using QuameNex.Common.Provider;

    public class DeviceScanningListDal : BaseRepository<DeviceScanningListModel>
    {
        #region 单例实体
        /// <summary>
        /// Adds no queries of its own; callers use this SingletonProvider instance.
        /// </summary>
        public static DeviceScanningListDal Instance { get { return SingletonProvider<DeviceScanningListDal>.Instance; } }
        #endregion
    }
}
