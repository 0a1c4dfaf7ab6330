/*
 * Repository for EmployeeUpdateModel rows with no queries of its own beyond BaseRepository,
 * obtained through the Instance property.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Model.HR;
namespace QuameNex.Dal.HR
{
    public class EmployeeUpdateDal : BaseRepository<QuameNex.Model.EmployeeUpdateModel>
    {
        public static EmployeeUpdateDal Instance
        {
            get
            {
                return SingletonProvider<EmployeeUpdateDal>.Instance;
            }
        }
    }
}
