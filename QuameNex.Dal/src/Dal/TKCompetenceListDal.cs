/*
 * Manages a permission group's device entries in TKCompetenceList. It can delete them by group,
 * read them raw by group, look up one entry's ID by group and device, and list entries with
 * readable mode labels, the group name and their CompetenceListID. Calls go to DataBaseCom._db,
 * and the list query takes an extra SQL condition from the caller.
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
    public class TKCompetenceListDal : BaseRepository<TKCompetenceListModel>
    {
        public static TKCompetenceListDal Instance { get { return SingletonProvider<TKCompetenceListDal>.Instance; } }

        #region---删除
        /// <summary>
        /// 根据权限组ID删除相关权限组
        /// </summary>
        /// <param name="CompetenceGroupID"></param>
        /// <returns></returns>
        public int DeleteCompetenceListByGID(int CompetenceGroupID)
        {
            string sql = "delete TKCompetenceList where CompetenceGroupID=@CompetenceGroupID";

            return DataBaseCom._db.ExecuteNonQuery(sql, new { CompetenceGroupID });
        }
        #endregion

        #region---查询
        /// <summary>
        /// 根据权限组id获取相关权限
        /// </summary>
        /// <param name="CompetenceGroupID"></param>
        /// <returns></returns>
        public DataTable GetTable(string CompetenceGroupID)
        {
            string sql = "select * from TKCompetenceList where CompetenceGroupID=@CompetenceGroupID";

            return DataBaseCom._db.ExecuteDataTable(sql, new { CompetenceGroupID });
        }


        /// <summary>
        /// Returns, as a string, the CompetenceListID of the entry for this group and device, or
        /// the empty string when there is none; if several match, the first row returned is used,
        /// since there is no ORDER BY.
        /// </summary>
        public string GetCompetenceListID(int CompetenceGroupID, int deviceID)
        {
            string CompetenceListID = string.Empty;

            string sql = "select CompetenceListID from TKCompetenceList where CompetenceGroupID=@CompetenceGroupID and deviceID=@deviceID";

            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { CompetenceGroupID, deviceID });

            if (dt.Rows.Count > 0)
            {
                CompetenceListID = dt.Rows[0][0].ToString();
            }
            return CompetenceListID;
        }

        /// <summary>
        /// 获取权限列表
        /// </summary>
        /// <param name="strwhere"></param>
        /// <returns></returns>
        public DataTable GetCompetenceList(string strwhere)
        {
            // Same query as TKCardListDal.GetCompetenceList plus a.CompetenceListID as the last
            // column; mode codes other than '0', '1' and '2' show as NULL.
            string sql = "select b.CompetenceGroupName,a.DeviceName,case a.ElevatorMode when '0' then '禁止使用所有电梯' when '1' then '允许使用所有电梯' when '2' then '允许使用指定电梯' end ElevatorMode,"
+ "case a.FloorMode when '0' then '禁止使用所有楼层' when '1' then '允许使用所有楼层' when '2' then '允许使用指定楼层' end FloorMode,case a.BalanceMode when '0' then '不限次数' when '1' then '按次使用' end BalanceMode,"
+ "a.UsedTimes,a.AvailableFloor,CONVERT(varchar(100), a.EndValidity, 111) EndValidity,a.CompetenceListID from TKCompetenceList a left join TKCompetenceGroup b on a.CompetenceGroupID =b.CompetenceGroupID  where 1=1 " + strwhere;

            // strwhere follows 'where 1=1' unchanged, so when it is not empty it must begin with
            // AND.
            return DataBaseCom._db.ExecuteDataTable(sql);
        }


        #endregion
    }
}
