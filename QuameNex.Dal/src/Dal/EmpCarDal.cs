/*
 * Serves employee-car data: car type lists, counted and paged car lists joined to employee, park
 * and car type, single deletes, the highest Id, a plate lookup and a paged delay log from
 * vEmpCarDelayLog. Each Count and Table pair takes the same where fragment, so a page and its
 * total come from one filter. Paging numbers the rows with ROW_NUMBER and keeps one page's range.
 */
using QuameNex.Common.Data;
using QuameNex.Model.Park;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuameNex.Dal
{
    /// <summary>
    /// 员工车辆信息数据接口
    /// </summary>
    public class EmpCarDal : BaseRepository<EmployeeCarModel>
    {
        public static EmpCarDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<EmpCarDal>.Instance; }
        }

        /// <summary>
        /// 获取司机类型菜单集合
        /// </summary>
        public List<CarTypeModel> GetCarTypes()
        {
            string sql = "SELECT * FROM Park_CarType";
            return DataBaseCom._db.ExecuteReader<CarTypeModel>(sql).ToList();
        }

        /// <summary>
        /// 获取司机类型菜单集合DataTabel
        /// </summary>
        public DataTable GetCarTypesTable()
        {
            // Runs the same query as GetCarTypes but returns a DataTable instead of typed models.
            string sql = "SELECT * FROM Park_CarType";
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 获取记录集合数量
        /// </summary>
        public int GetCount(string where)
        {
            // where follows WHERE 1=1 unchanged, so it must be empty or start with AND; aliases C,
            // E, P and T are available.
            string sql = String.Format(@"SELECT COUNT(1) FROM Park_EmployeeCar C INNER JOIN Employee E ON C.EmpId=E.EmpID
INNER JOIN Park_ParkList P ON C.ParkId=P.parkid 
INNER JOIN Park_CarType T ON T.CarType=C.CarType WHERE 1=1 {0}", where);
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 获取记录集合数据DataTable
        /// </summary>
        public DataTable GetTable(string where, int pageIndex, int pageSize)
        {
            string sql = string.Format(@"(SELECT C.Id,C.CarNo,P.park_name,E.EmpName,E.DptName,T.TypeName,C.Period,C.Operator,C.OperateTime
FROM Park_EmployeeCar C LEFT JOIN Employee E ON C.EmpId=E.EmpID
INNER JOIN Park_ParkList P ON C.ParkId=P.parkid 
INNER JOIN Park_CarType T ON T.CarType=C.CarType WHERE 1=1 {0})a", where);
            // Rows are numbered by a.ID descending; pageIndex 2 with pageSize 15 keeps nr 16 to
            // 30.
            string strSql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", sql, pageIndex, pageSize, "a.ID", "Desc");
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        /// <param name="id"></param>
        public void Delete(int id)
        {
            // The Id is an int formatted into the text, and an Id that matches no row deletes
            // nothing.
            string sql = String.Format("DELETE Park_EmployeeCar WHERE Id={0}", id);
            DataBaseCom._db.ExecuteNonQuery(sql, null);
        }

        /// <summary>
        /// 获取最大Id
        /// </summary>
        public int GetMaxId()
        {
            // Returns 0 for an empty table instead of NULL, so the int cast holds.
            string sql = @"IF EXISTS(SELECT TOP 1 Id FROM Park_EmployeeCar) SELECT MAX(Id) FROM Park_EmployeeCar ELSE SELECT 0";
            return (int)DataBaseCom._db.ExecuteScalar(sql, null);
        }

        /// <summary>
        /// 判断是否属于员工车辆
        /// </summary>
        public bool IsEmpCar(string carNo)
        {
            string sql = "SELECT COUNT(1) FROM Park_EmployeeCar WHERE CarNo=@carNo";
            // carNo is bound as a parameter and a null carNo is sent as an empty string; one or
            // more matching rows gives true.
            return (int)DataBaseCom._db.ExecuteScalar(sql, new { carNo = carNo ?? string.Empty }) > 0;
        }

        /// <summary>
        /// 获取员工车辆延期日志集合数量
        /// </summary>
        public int GetDelayLogCount(string where)
        {
            // Counts rows of the view; the filter must be empty or start with AND.
            string sql = String.Format(@"SELECT COUNT(1) FROM vEmpCarDelayLog WHERE 1=1 {0}", where);
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 获取员工车辆延期日志集合数据DataTable
        /// </summary>
        public DataTable GetDelayLogTable(string where, int pageIndex, int pageSize)
        {
            string sql = string.Format(@"(SELECT * FROM vEmpCarDelayLog WHERE 1=1 {0}) a", where);
            // The delay log is ordered by OperateTime descending rather than by Id, so its pages
            // follow operation time.
            string strSql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", sql, pageIndex, pageSize, "OperateTime", "Desc");
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }
    }
}
