/*
 * Reads and deletes CompetenceList rules, the per-door settings of a CompetenceGroupID. Rules are
 * removed either by group or by the Category and ObjectID pair they belong to.
 */
using System.ComponentModel;
using System.Data;
using QuameNex.Access684.Model;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class CompetenceListDal : QuameNex.Common.Data.BaseRepository<CompetenceListModel>
    {
        #region 实现单例
        public static CompetenceListDal Instance
        {
            get { return SingletonProvider<CompetenceListDal>.Instance; }
        }
        #endregion

        /// <summary>
        /// 通过权限组ID删除对应的权限
        /// </summary>
        /// <param name="CompetenceGroupID"></param>
        /// <returns></returns>
        public int DeleteCompetenceListBy(int CompetenceGroupID)
        {
            string sqlstr = @"delete CompetenceList where CompetenceGroupID=@CompetenceGroupID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { CompetenceGroupID });
        }

        /// <summary>
        /// 通过权限组ID获取对应的内容
        /// </summary>
        /// <param name="CompetenceGroupID"></param>
        /// <returns></returns>
        public DataTable GetCompetenceListBy(int CompetenceGroupID)
        {
            // Sorted by ValidDoorNo, so rows come back in door-number order.
            string sqlstr = @"select * from CompetenceList where CompetenceGroupID=@CompetenceGroupID
                            order by ValidDoorNo asc";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { CompetenceGroupID });
        }

        /// <summary>
        /// 通过门通道删除对应的权限
        /// </summary>
        /// <param name="category"></param>
        /// <param name="objectId"></param>
        public int Delete(int category, int objectId)
        {
            // Both columns must match: category 1 with objectId 12 removes only category 1 rules
            // whose ObjectID is 12, leaving rules of other categories with the same ObjectID.
            string sqlstr = @"delete CompetenceList where Category=@Category and ObjectID=@ObjectID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { Category = category, ObjectID = objectId });
        }
    }
}
