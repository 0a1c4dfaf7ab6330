/*
 * Reads and deletes visitor records in T_Employee. GetDataTable returns visitor columns under
 * display headers for a caller-built filter, and GetEmpByCardID finds the latest visitor holding a
 * card. Delete removes visitors together with their door, competence and permission rows in one
 * batch.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
using QuameNex.Model.Visitor;
namespace QuameNex.Dal
{
    public class TEmployeeDal : BaseRepository<QuameNex.Model.Visitor.TEmployeeModel>
    {
        public static TEmployeeDal Instance
        {
            get
            {
                return SingletonProvider<TEmployeeDal>.Instance;
            }
        }

        public DataSet GetDataTable(string strWhere)
        {
            // The filter is appended directly after "1=1" with no space, so strWhere must begin
            // with a space and a connector.
            string sql = "select t.EmpNo 访客编号,t.EmpName 访客名称,t.Sex 访客性别,t.Pnum 访客数量,t.CardType 证件类型,t.IDCard 证件号码,t.Phone 联系电话,t.Photo 照片,t.USBPhoto 拍照照片,t.CardID 卡号,t.CarNo 车牌号,t.DptName 访客类型,t.Remarks 来访事由,t.Carriedby 携带物品,t.Workaddr 访客单位,t.UG_Phone 被访人电话,t.AccessDepartment 被访部门,t.AccessPerson 被访人  from T_Employee t where 1=1" + strWhere;
            return DataBaseCom._db.ExecuteDataSet(sql);
        }

        public DataTable GetEmpByCardID(string CardID)
        {
            // Ordering by EnterDate descending makes TOP 1 the most recently entered visitor for
            // this card.
            var sql = "select top 1 empid,CardNo,empno,empname,USBPhoto,E.DptName AS VisitorType From T_Employee E,department d  where CardID=@CardID order by EnterDate desc";
            return DataBaseCom._db.ExecuteDataTable(sql, new { CardID = CardID });
        }

        public void Delete(List<int> visitorIds)
        {
            // An empty list returns before building the SQL, so the IN lists are never empty.
            if (visitorIds.Count == 0) return;
            var visitors = string.Join(",", visitorIds);
            // All five placeholders get the same list of ints, for example "3,8". The order
            // matters: the joins through T_Employee need its CompetenceGroupId to find the related
            // relation and group rows, so the T_Employee rows are deleted last.
            var sql = string.Format(@"DELETE Visitor_OtherDoors WHERE VisitorID IN ({1});
DELETE VisitorCompetenceList WHERE EmployeeID IN({2});
DELETE Visitor_PublicPermDevPermRelation FROM T_Employee T 
INNER JOIN Visitor_PublicPermDevPermRelation R ON T.CompetenceGroupId=R.CompetenceGroupDId
WHERE T.EmpId IN ({3});
DELETE CompetenceGroupD FROM T_Employee T 
INNER JOIN CompetenceGroupD G ON T.CompetenceGroupId=G.CompetenceGroupDID
WHERE T.EmpId IN ({4});
DELETE T_Employee WHERE EmpID IN({0});",visitors,visitors,visitors,visitors,visitors);
            DataBaseCom._db.ExecuteNonQuery(sql);
        }
    }
}
