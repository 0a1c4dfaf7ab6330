/*
 * Gives VisitorOtherDoorModel rows only the inherited BaseRepository members, reached through
 * Instance, which returns the object SingletonProvider supplies.
 */
using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Model.Visitor;

namespace QuameNex.Dal

{
    /// <summary>
    /// 外出门禁权限组“设备”
    /// </summary>    
    public class VisitorOtherDoorDal : BaseRepository<VisitorOtherDoorModel>
    {
        #region ---[ 静态 ]-----------------------

        public static VisitorOtherDoorDal Instance { get { return SingletonProvider<VisitorOtherDoorDal>.Instance; } }

        #endregion
    }
}
