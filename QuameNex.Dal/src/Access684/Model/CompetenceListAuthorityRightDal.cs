/*
 * Repository for CompetenceListAuthorityRight, the links between an employee right record and a
 * permission group. Delete removes links to named groups, then removes any employee record left
 * with no links. BatchAdd loads many links through a temporary table held on one connection.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
namespace QuameNex.Access684.Model
{
    public class CompetenceListAuthorityRightDal : BaseRepository<CompetenceListAuthorityRightModel>
    {
        #region 实例

        public static CompetenceListAuthorityRightDal Instance
        {
            get { return SingletonProvider<CompetenceListAuthorityRightDal>.Instance; }
        }
        #endregion

        public void Delete(string empRightIDs, string pubComs)
        {
            // The statements run in this order in one batch. After the named groups' links for the
            // given records go, every CompetenceListAuthorityEmployee row with no remaining rights
            // is deleted, including rows not listed in empRightIDs. Group names match with the
            // same quote-comma-quote wrapping as the group queries.
            var sql = string.Format(
                @"DELETE CompetenceListAuthorityRight FROM CompetenceListAuthorityRight R 
INNER JOIN CompetenceListAuthorityGroup G ON R.CompetenceListAuthorityGroupId=G.Id
WHERE R.EmployeeRightId IN({0}) AND CHARINDEX(''',''' + G.Name + ''',''', ''',''' + @PubComs + ''',''')>0

DELETE CompetenceListAuthorityEmployee FROM CompetenceListAuthorityEmployee CE
WHERE (SELECT COUNT(*) FROM CompetenceListAuthorityRight WHERE EmployeeRightId=CE.Id)=0",
                ToIdList(empRightIDs));

            DataBaseCom._db.ExecuteNonQuery(sql, new { PubComs = pubComs ?? string.Empty });
        }

        /// <summary>
        /// Parses each comma-separated item and rejoins them, throwing FormatException on an empty
        /// or non-numeric item.
        /// </summary>
        private static string ToIdList(string ids)
        {
            return string.Join(",", ids.Split(',').Select(s => int.Parse(s).ToString()));
        }

        public void BatchAdd(List<CompetenceListAuthorityRightModel> list)
        {
            SqlServerDatabase db = (SqlServerDatabase)DataBaseCom._db;
            // The INSERT ... SELECT * that follows copies by position, so these four columns must
            // match the column order of CompetenceListAuthorityRight.
            var p1 = @"CREATE TABLE #TEMP(
    ID NVARCHAR(50) NOT NULL,
    EmployeeRightId INT NOT NULL,
    PermID INT NOT NULL,
    CompetenceListAuthorityGroupId INT NOT NULL); ";

            var p2 = "INSERT INTO CompetenceListAuthorityRight SELECT * FROM #TEMP;";

            using (var conn = db.GetConnection())
            {
                conn.Open();

                db.ExecuteNonQuery(p1, conn);
                foreach (var model in list)
                {
                    // Id is written as quoted text with single quotes doubled, and the three
                    // integers are formatted in directly.
                    var ins = string.Format("INSERT INTO #TEMP VALUES('{0}',{1},{2},{3})",
                        Convert.ToString(model.Id).Replace("'", "''"), model.EmployeeRightId, model.PermID, model.CompetenceListAuthorityGroupId);

                    db.ExecuteNonQuery(ins, conn);
                }

                // Copies every staged row in one statement. An empty list still creates #TEMP and
                // copies nothing.
                db.ExecuteNonQuery(p2, conn);

            }
        }
    }
}
