/*
 * Repository for vPersonToDoorModel report rows, adding nothing beyond BaseRepository and the
 * Instance accessor.
 */
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
namespace QuameNex.Dal.Report
{
    public class vPersonToDoorDal : BaseRepository<QuameNex.Model.Report.vPersonToDoorModel>
    {
        public static vPersonToDoorDal Instance
        {
            get
            {
                return SingletonProvider<vPersonToDoorDal>.Instance;
            }
        }
    }
}
