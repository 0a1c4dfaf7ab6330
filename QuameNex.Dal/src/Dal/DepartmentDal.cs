/*
 * Reads Department rows as child lists, a JSON tree-grid string, a list of distinct names and a
 * filtered DataTable, and works out the next numeric department number.
 */
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace QuameNex.Dal
{
    public class DepartmentDal:BaseRepository<DepartmentModel>
    {
        public static DepartmentDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<DepartmentDal>.Instance; }
        }
        public IEnumerable<DepartmentModel> GetChildren(int parentid = 0)
        {
            // Matches on DptParntID; the default of 0 asks for the top level.
            return base.GetWhere(new { DptParntID = parentid });
        }

        public string GetDepartmentTreegridData()
        {
            // Serializes only the direct children of parent 0; deeper levels are not loaded here.
            return JSONhelper.ToJson(Instance.GetChildren());
        }

        public IEnumerable<DepartmentModel> GetDepartment()
        {
            string sql="select distinct DptName from department";
            return  base.GetList(sql, "");
        }

        /// <summary>
        /// 获取组织机构表所有数据
        /// </summary>
        public DataTable GetAllData(string strWhere)
        {
            // strWhere is appended after "where 1=1 " unchanged, so it must be empty or begin with
            // AND.
            string strSql = "select DptNo,DptName,DptParntNo,DptParntName,LimitCount,DptMngr,DptPhone from Department where 1=1 "+ strWhere;
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 获取一个部门编号
        /// </summary>
        public string GetNewDptNo()
        {
            string sql = "SELECT TOP 1 DptNo FROM Department WHERE ISNUMERIC(DptNo)=1 ORDER BY CAST(DptNo AS INT) DESC";
            // Takes the largest numeric DptNo and adds one, so 42 gives "43". When no numeric
            // number exists, the scalar goes to ConvertHelper.ToInt32 with 0 as the fallback.
            return (ConvertHelper.ToInt32(DataBaseCom._db.ExecuteScalar(sql),0) + 1).ToString();
        }
    }
}
