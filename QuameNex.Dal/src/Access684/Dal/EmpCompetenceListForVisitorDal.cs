/*
 * Repository for EmpCompetenceListForVisitorModel that adds nothing beyond exposing
 * SingletonProvider's instance of this class as Instance.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
namespace QuameNex.Access684.Dal
{
    public class EmpCompetenceListForVisitorDal : BaseRepository<EmpCompetenceListForVisitorModel>
    {
        #region 实例

        public static EmpCompetenceListForVisitorDal Instance
        {
            get { return SingletonProvider<EmpCompetenceListForVisitorDal>.Instance; }
        }
        #endregion
    }
}
