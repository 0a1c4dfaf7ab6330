/*
 * Repoints the TK group mapped to a permission group: each CompetenceGroupD_TK row for the given
 * CompetenceGroupDID gets the new TKCompetenceGroupID, and the number of updated rows is returned,
 * 0 when no mapping row exists.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class CompetenceGroupD_TKDal : QuameNex.Common.Data.BaseRepository<CompetenceGroupD_TKModel>
    {
        #region 实现单例
        public static CompetenceGroupD_TKDal Instance
        {
            get { return SingletonProvider<CompetenceGroupD_TKDal>.Instance; }
        }
        #endregion

        public int UpdateBy(int TKCompetenceGroupID, string CompetenceGroupDID)
        {
            string sqlstr = @"update CompetenceGroupD_TK set TKCompetenceGroupID=@TKCompetenceGroupID where CompetenceGroupDID=@CompetenceGroupDID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { TKCompetenceGroupID, CompetenceGroupDID });
        }
    }
}
