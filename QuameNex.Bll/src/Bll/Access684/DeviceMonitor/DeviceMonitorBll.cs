/*
 * Declares only a singleton accessor and a private static Socket field, which is shared by every
 * instance of the class.
 */
using QuameNex.Common.Data;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using System.Net.Sockets;

namespace QuameNex.Bll.Access684.DeviceMonitor
{
   public class DeviceMonitorBll
    {
        #region 属性实例

        /// <summary>
        ///     获取当前实例
        /// </summary>
        public static DeviceMonitorBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<DeviceMonitorBll>.Instance; }
        }
        #endregion

        #region 网络端口通讯

        #region 私有公共变量
        private static Socket client;
        #endregion
        #endregion
    }
}
