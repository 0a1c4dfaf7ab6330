/*
 * Stores and looks up links between employees and WeChat OAuth IDs in Employee_OAuth: it reads by
 * EmpID or by OAuth ID, inserts a link, and checks whether an OAuth ID is already in use.
 */
using System;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
namespace QuameNex.Dal.Visitor
{
    public class Employee_OAuthDal : BaseRepository<QuameNex.Model.Visitor.Employee_OAuthModel>
    {
        public static Employee_OAuthDal Instance
        {
            get
            {
                return SingletonProvider<Employee_OAuthDal>.Instance;
            }
        }

        /// <summary>
        /// EmpID is an int, so the concatenated SQL holds only digits.
        /// </summary>
        public DataTable GetEmployee_OAuthByEmpID(int empID)
        {
            var sql = "select * from Employee_OAuth where EmpID=" + empID;
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        public DataTable GetEmployee_OAuthByWeXinOAuth(string weXinOAuth)
        {
            // Single quotes in the ID are doubled and null is treated as empty.
            var sql = "select * from Employee_OAuth where weXinOAuth='" + (weXinOAuth ?? "").Replace("'", "''")+"'";
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        public void SaveEmpOAuth(string id, int empID, string weXinOAuth, int audit)
        {
            // Id and WeXinOAuth are quoted with single quotes doubled; EmpID and Audit are written
            // as numbers.
            var sql = string.Format("insert into Employee_OAuth(Id,EmpID,WeXinOAuth,Audit)values('{0}',{1},'{2}',{3})", (id ?? "").Replace("'", "''"), empID, (weXinOAuth ?? "").Replace("'", "''"), audit);
            DataBaseCom._db.ExecuteNonQuery(sql);
        }

        public bool IsWeXinOAuthExisted(string weXinOAuth)
        {
            var sql = string.Format("select count(*) from Employee_OAuth where WeXinOAuth='{0}'", (weXinOAuth ?? "").Replace("'", "''"));
            var result = DataBaseCom._db.ExecuteScalar(sql);
            // The count is compared as text, so "0" means false and any other count means true.
            if (result.ToString() == "0") return false;
            return true;
        }

    }
}
