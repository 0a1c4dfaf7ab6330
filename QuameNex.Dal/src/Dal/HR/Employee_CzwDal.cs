/*
 * Handles an employee's competence rows. GetCompetenceBy reads a department's dgmid, which a
 * caller can pass to InsertEmpCompetence to add an EmpCompetenceList row for the employee.
 * UpdateEmpCompetenceCard later writes a card number into that employee's rows whose CardNo is
 * still empty.
 */
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Model.HR;
using System;
using System.Data;
using System.Linq;
namespace QuameNex.Dal.HR
{
    public class Employee_CzwDal : BaseRepository<Employee_CzwModel>
    {
        public static Employee_CzwDal Instance
        {
            get
            {
                return SingletonProvider<Employee_CzwDal>.Instance;
            }
        }

        /// <summary>
        /// Returns the department's dgmid, or 0 when no Department row has that DptID; a NULL dgmid
        /// makes Convert.ToInt32 throw instead.
        /// </summary>
        public int GetCompetenceBy(int DptID) {

            int CompetenceGroupID = 0;      
            string sql = "select dgmid from Department where DptID=@DptID";
            DataTable tmpTable = DataBaseCom._db.ExecuteDataTable(sql,new{DptID= DptID });
            if (tmpTable.Rows.Count > 0) {

                CompetenceGroupID = Convert.ToInt32(tmpTable.Rows[0][0]);             
            }
            return CompetenceGroupID;
        }

        public int InsertEmpCompetence(int EmployeeID,int CompetenceGroupID)
        {
            // The values have no column list, so their order must follow EmpCompetenceList's
            // column order; both IDs are ints and format as digits only.
            string sql = string.Format("insert into EmpCompetenceList values({0},{1},'','1111',0,10000,'2099-01-01 23:59:59',0)", EmployeeID, CompetenceGroupID);
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }

        public int UpdateEmpCompetenceCard(int EmployeeID, string CardID)
        {
            // Only rows whose CardNo is still empty are changed, so a second call for the same
            // employee matches nothing and returns 0.
            string sql = string.Format("update EmpCompetenceList set CardNo = @CardID where EmployeeID = @EmployeeID and CardNo = ''");
            return DataBaseCom._db.ExecuteNonQuery(sql,new{EmployeeID=EmployeeID,CardID=CardID});
        }
    }
}
