/*
 * Exposes the inherited BaseRepository operations for DeviceRecordHModel through the Instance
 * property, adding no queries of its own.
 */
namespace QuameNex.Access684.Dal
{
    using QuameNex.Access684.Model;
    using QuameNex.Common.Data;
    using QuameNex.Common.Provider;

    public class DeviceRecordHDal : BaseRepository<DeviceRecordHModel>
    {
        #region 单例实体
        public static DeviceRecordHDal Instance { get { return SingletonProvider<DeviceRecordHDal>.Instance; } }
        #endregion
    }
}
