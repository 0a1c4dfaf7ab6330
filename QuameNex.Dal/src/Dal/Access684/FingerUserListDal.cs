using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// FingerUserListDal DAL类
    /// </summary>
    public class FingerUserListDal : BaseRepository<FP1UserListModel>
    {
        #region boilerplate

        /// <summary>
        /// Only the shared instance is added; all data access comes from BaseRepository.
        /// </summary>
        public static FingerUserListDal Instance { get => SingletonProvider<FingerUserListDal>.Instance; }

        #endregion
    }
}
