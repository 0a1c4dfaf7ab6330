/*
 * Gives one shared instance that reads the anti-passback area rows linked to a given GroupLinkID
 * as a DataTable.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Linq;
using QuameNex.Access684.Model;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// AntiPassAreaDal DAL类
    /// </summary>
    public class AntiPassAreaDal : BaseRepository<AntiPassAreaModel>
    {
        #region boilerplate

        public static AntiPassAreaDal Instance { get => SingletonProvider<AntiPassAreaDal>.Instance; }

        #endregion
        /// <summary>
        /// 获取防闯回数据表
        /// </summary>
        public System.Data.DataTable GetDataTable(string GroupLinkID)
        {
            // Only GroupID, GroupLinkID and GroupLevel are returned, and the link ID is bound as a
            // parameter rather than spliced into the text.
            string sql = @"select GroupID,GroupLinkID,GroupLevel from AntiPassArea where GroupLinkID=@GroupLinkID";
            return Common.Data.DataBaseCom._db.ExecuteDataTable(sql, new { GroupLinkID = GroupLinkID });
        }
    }
}
