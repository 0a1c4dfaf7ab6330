/*
 * Gives ID-card sign-in records only the inherited BaseRepository<IDCardSignModel> members and
 * adds no queries; callers reach it through Instance, which returns the object SingletonProvider
 * supplies.
 */
using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Model.Visitor;

namespace QuameNex.Dal

{
    /// <summary>
    /// “身份证签到”数据访问类
    /// </summary>    
    public class IDCardSignDal : BaseRepository<IDCardSignModel>
    {
        #region ---[ 静态 ]-----------------------

        public static IDCardSignDal Instance { get { return SingletonProvider<IDCardSignDal>.Instance; } }

        #endregion
    }
}
