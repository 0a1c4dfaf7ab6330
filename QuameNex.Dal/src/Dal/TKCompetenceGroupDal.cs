/*
 * Reads permission-group links. GetByWhere looks up the TK group ID mapped to a CompetenceGroupDID
 * in CompetenceGroupD_TK, and GetAllCardPermGroupRelates returns the whole TK_Card_PermGroup
 * table. Both run SQL directly through DataBaseCom._db.
 */
using QuameNex.Common.Provider;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    public class TKCompetenceGroupDal : BaseRepository<TKCompetenceGroupModel>
    {
        public static TKCompetenceGroupDal Instance { get { return SingletonProvider<TKCompetenceGroupDal>.Instance; } }
        #region---查询

        /// <summary>
        /// 获取权限组ID
        /// </summary>
        /// <param name="CompetenceGroupDID"></param>
        /// <returns></returns>
        public string GetByWhere(string CompetenceGroupDID)
        {
            string tkCompetenceGroupID;
            string sql = "select TKCompetenceGroupID from CompetenceGroupD_TK where CompetenceGroupDID=@CompetenceGroupDID";

            // The value comes back as a string from ExecuteFiledValue; what it returns when no
            // mapping row exists depends on that helper.
            tkCompetenceGroupID = DataBaseCom._db.ExecuteFiledValue(sql, new { CompetenceGroupDID });

            return tkCompetenceGroupID;
        }

        /// <summary>
        /// 获取表TK_Card_PermGroup中权限组信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllCardPermGroupRelates()
        {
            string sql = @"SELECT * FROM TK_Card_PermGroup";

            return DataBaseCom._db.ExecuteDataTable(sql);
        }
        #endregion
    }
}
