/*
 * Manages XClassSet shift classes: GetMaxID proposes the next ClassID, which the caller passes to
 * InsertXClassSet, and UpdateXClassSet changes an existing class.
 */
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class XClassSetDal : BaseRepository<XClassSetModel>
    {
        public static XClassSetDal Instance
        {
            get
            {
                return SingletonProvider<XClassSetDal>.Instance;
            }
        }

        public int GetMaxID()
        {
            // The next ID is max+1, or 1 for an empty table; for example, a max of 7 gives 8.
            string strsql = "select IsNull(max(ClassID),0)+1 as ClassID from XClassSet";
            return Common.PublicMethod.GetInt(DataBaseCom._db.ExecuteFiledValue(strsql), 0);
        }
        #region 修改
        public int UpdateXClassSet(string LineName, string StartTime, string EndTime, string LineAllTime, string ReturnTime, string ClassID)
        {
            // The class name is not changed here; only the line and time fields are.
            var sql = "update XClassSet set LineName=@LineName,StartTime=@StartTime,EndTime=@EndTime,LineAllTime=@LineAllTime,ReturnTime=@ReturnTime where ClassID=@ClassID";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { LineName = LineName, StartTime = StartTime, EndTime = EndTime, LineAllTime = LineAllTime, ReturnTime = ReturnTime, ClassID = ClassID });
        }
        #endregion

        #region 添加
        public int InsertXClassSet(string ClassName, string LineName, string StartTime, string EndTime, string LineAllTime, string ReturnTime, string ClassID)
        {
            // The values have no column list, so their order must follow XClassSet's columns, with
            // the caller-supplied ClassID first.
            var sql = "insert into XClassSet values(@ClassID,@ClassName,@LineName,@StartTime,@EndTime,@LineAllTime,@ReturnTime)";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { ClassID = ClassID, ClassName = ClassName, LineName = LineName, StartTime = StartTime, EndTime = EndTime, LineAllTime = LineAllTime, ReturnTime = ReturnTime});
        }
        #endregion
    }
}
