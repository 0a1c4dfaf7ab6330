/*
 * Repository for CompetenceListAuthorityLogModel with no queries of its own. Instance returns
 * SingletonProvider's instance of this class.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
namespace QuameNex.Access684.Model
{
    public class CompetenceListAuthorityLogDal : BaseRepository<CompetenceListAuthorityLogModel>
    {
        #region 实例

        public static CompetenceListAuthorityLogDal Instance
        {
            get { return SingletonProvider<CompetenceListAuthorityLogDal>.Instance; }
        }
        #endregion
    }
}
