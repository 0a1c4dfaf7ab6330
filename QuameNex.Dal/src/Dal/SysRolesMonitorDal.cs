/*
 * Exposes the monitor role repository only through its Instance accessor; every data method it has
 * comes from BaseRepository<SysRolesMonitorModel>.
 */
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Dal
{
    /// <summary>
    /// 监听数据访问类
    /// </summary>
    public class SysRolesMonitorDal : BaseRepository<SysRolesMonitorModel>
    {

        public static SysRolesMonitorDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<SysRolesMonitorDal>.Instance; }
        }
    }
}
