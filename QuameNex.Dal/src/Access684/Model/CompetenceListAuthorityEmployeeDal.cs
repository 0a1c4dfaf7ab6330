/*
 * Repository for CompetenceListAuthorityEmployee, the right records tied to a card number and
 * employee. Lookups and updates match on CardNo. DeleteByIDs removes records together with their
 * CompetenceListAuthorityRight rows in one batch.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuameNex.Access684.Model
{
    public class CompetenceListAuthorityEmployeeDal : BaseRepository<CompetenceListAuthorityEmployeeModel>
    {
        #region 实例

        public static CompetenceListAuthorityEmployeeDal Instance
        {
            get { return SingletonProvider<CompetenceListAuthorityEmployeeDal>.Instance; }
        }
        #endregion

        public int DeleteByIDs(string IDs)
        {
            // Null or empty input deletes nothing and returns 0.
            if (string.IsNullOrEmpty(IDs)) return 0;
            // Every item goes through int.Parse, so one non-numeric item throws before any SQL
            // runs.
            IDs = string.Join(",", IDs.Split(',').Select(s => int.Parse(s).ToString()));

            // The same IDs are matched against Id in CompetenceListAuthorityEmployee and against
            // EmployeeRightId in CompetenceListAuthorityRight.
            string Sql = string.Format(@"delete CompetenceListAuthorityEmployee where Id IN({0})" +
                "\r\n" +
                @"DELETE CompetenceListAuthorityRight WHERE EmployeeRightId IN({1})",
                IDs, IDs);
            return DataBaseCom._db.ExecuteNonQuery(Sql);
        }
        public IEnumerable<CompetenceListAuthorityEmployeeModel> Get(string CardID, int EmpID)
        {
            var Sql = @"SELECT * FROM CompetenceListAuthorityEmployee where EmployeeID=@EmployeeID and CardNo=@CardNo";
            // A null card number is sent as an empty string, so it matches records whose CardNo is
            // '' rather than NULL.
            return DataBaseCom._db.ExecuteReader<CompetenceListAuthorityEmployeeModel>(Sql, new { EmployeeID = EmpID, CardNo = CardID ?? string.Empty });
        }
        public IEnumerable<CompetenceListAuthorityEmployeeModel> Get(string CardID)
        {
            var Sql = @"SELECT * FROM CompetenceListAuthorityEmployee where CardNo=@CardNo";
            return DataBaseCom._db.ExecuteReader<CompetenceListAuthorityEmployeeModel>(Sql, new { CardNo = CardID ?? string.Empty });
        }
        /// <summary>
        /// Moves every record on cardNo to newCardNo.
        /// </summary>
        public int UpdateCardNo(string cardNo, string newCardNo)
        {
            var Sql = @"update CompetenceListAuthorityEmployee set CardNo=@newCardNo where CardNo=@CardNo";
            return DataBaseCom._db.ExecuteNonQuery(Sql, new { CardNo = cardNo, newCardNo = newCardNo });
        }
        /// <summary>
        /// disable true writes UserState 1 and false writes 0, for every record on the card.
        /// </summary>
        public int UpdateStatus(string cardNo, bool disable)
        {
            var Sql = @"update CompetenceListAuthorityEmployee set UserState=@UserState where CardNo=@CardNo";
            return DataBaseCom._db.ExecuteNonQuery(Sql, new { CardNo = cardNo, UserState = disable ? 1 : 0 });
        }
    }
}
