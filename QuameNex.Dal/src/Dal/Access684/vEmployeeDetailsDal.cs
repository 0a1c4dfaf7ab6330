/*
 * Exposes one shared repository instance for vEmployeeDetailsModel rows, and all of its operations
 * come from BaseRepository.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// vEmployeeDetailsDal DAL类
    /// </summary>
    public class vEmployeeDetailsDal : BaseRepository<vEmployeeDetailsModel>
    {
        #region boilerplate

        public static vEmployeeDetailsDal Instance { get => SingletonProvider<vEmployeeDetailsDal>.Instance; }

        #endregion
    }
}
