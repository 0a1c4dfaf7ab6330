/*
 * Works on XLinePoint rows of a patrol line: it totals the points' PointTime and renames the line
 * on all of its points.
 */
using System;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
namespace QuameNex.Dal
{
    public class XLinePointDal : BaseRepository<XLinePointModel>
    {
        public static XLinePointDal Instance
        {
            get
            {
                return SingletonProvider<XLinePointDal>.Instance;
            }
        }
       
        /// <summary>
        /// Returns the sum of PointTime for the line, for example 5 and 10 give 15. It returns 0
        /// when the line has no points, because SUM then yields a NULL, and -1 when the query
        /// throws.
        /// </summary>
        public int GetAllTime(string lineID) {

            try {
                int AllTime = 0;
                string strWhere = "select sum(PointTime) from XLinePoint where LineID = @LineID";
               DataTable tmpTable = DataBaseCom._db.ExecuteDataTable(strWhere,new{LineID=lineID});
                if (tmpTable.Rows.Count > 0 && tmpTable.Rows[0][0] != DBNull.Value) {
                    AllTime = Convert.ToInt32(tmpTable.Rows[0][0]);
                }
                return AllTime;
            }
            catch {
                return -1;
            }
        }
        #region 修改巡检点线路名称
        /// <summary>
        /// Every point row of the line gets the new name, so it stays in step with XLineName after
        /// a rename.
        /// </summary>
        public int UpdatePointName(string LineName, string LineID)
        {
            var sql = "update XLinePoint set LineName=@LineName where LineID=@LineID";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { LineName = LineName, LineID= LineID });
        }
        #endregion
    }
}
