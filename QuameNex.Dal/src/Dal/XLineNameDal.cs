/*
 * Manages XLineName patrol lines. GetMaxID proposes a LineID that is unused in both XLineName and
 * XLinePoint. Callers pass that ID to InsertXLineName, while UpdateXLineName changes an existing
 * line's fields.
 */
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class XLineNameDal : BaseRepository<XLineNameModel>
    {
        public static XLineNameDal Instance
        {
            get
            {
                return SingletonProvider<XLineNameDal>.Instance;
            }
        }

        /// <summary>
        /// Takes the larger of the two next-IDs so the new line clashes with neither table: if
        /// XLinePoint's max is 5 and XLineName's is 3, i=6 and j=4, so it returns 6.
        /// </summary>
        public int GetMaxID() {
            string strsql = "select IsNull(max(LineID),0)+1 as LineID from XLinePoint";
            int i = Common.PublicMethod.GetInt(DataBaseCom._db.ExecuteFiledValue(strsql), 0);
            string strsql1 = "select IsNull(max(LineID),0)+1 as LineID from XLineName";
            int j = Common.PublicMethod.GetInt(DataBaseCom._db.ExecuteFiledValue(strsql1), 0);
            if (i < j)
            {
                return j;
            }
            else
            {
                return i;
            }
          
        }
        #region 修改巡检线路
        public int UpdateXLineName(string LineName, string FirstName, string PointTeen, string AllTime, string LineID)
        {
            var sql = "update XLineName set LineName=@LineName,FirstName=@FirstName,PointTeen=@PointTeen,AllTime=@AllTime where LineID=@LineID";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { LineName = LineName, FirstName = FirstName, PointTeen = PointTeen, AllTime = AllTime, LineID = LineID });
        }
        #endregion

        #region 添加巡检线路
        public int InsertXLineName(string LineID, string LineName, string FirstName, string PointTeen, string AllTime)
        {
            // The values have no column list, so their order must follow XLineName's columns.
            var sql = "insert into XLineName values(@LineID,@LineName,@FirstName,@PointTeen,@AllTime)";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { LineID = LineID, LineName = LineName, FirstName = FirstName, PointTeen = PointTeen, AllTime = AllTime });
        }
        #endregion
    }
}
