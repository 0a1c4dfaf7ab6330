/*
 * Singleton repository for EmployeeModel_Park rows that adds no queries, so all data access comes
 * from BaseRepository members.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    /// <summary>
    /// 员工车辆数据层
    /// </summary>
    public class EmployeeParkDal : BaseRepository<EmployeeModel_Park>
    {
        #region 属性
        public static EmployeeParkDal Instance
        {
            get { return SingletonProvider<EmployeeParkDal>.Instance; }
        }
        #endregion
    }
}
