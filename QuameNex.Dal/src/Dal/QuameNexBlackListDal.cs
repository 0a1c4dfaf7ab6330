/*
 * Repository for blacklist entries that also looks up an employee's EmpID in T_Employee from a
 * name and card number.
 */
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class QuameNexBlackListDal : BaseRepository<QuameNexBlackListModel>
    {
        public static QuameNexBlackListDal Instance
        {
            get
            {
                return SingletonProvider<QuameNexBlackListDal>.Instance;
            }
        }

        /// <summary>
        /// Both EmpName and CardID must match for a row to be found.
        /// </summary>
        public string GetEmpIDByWhere(string EmpName,string CardID) {
              string sql = "select EmpID from T_Employee where EmpName=@EmpName and CardID=@CardID";
            return  DataBaseCom._db.ExecuteFiledValue(sql,new{EmpName=EmpName,CardID=CardID});
        }
    }
}
