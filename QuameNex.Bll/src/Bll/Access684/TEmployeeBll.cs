/*
 * Handles T_Employee visitor records. It inserts visitors, deletes them by ID list, looks them up
 * by EmpID or ID card, counts today's entries and visitors who have not returned, and generates
 * day-prefixed visitor numbers. The parameterless Delete instead clears every competence group
 * tagged with the temporary-group remark, together with its dependent rows. Results that report
 * success are returned as JsonMessage strings.
 */
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model.Visitor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace QuameNex.Bll.Access684
{
    public class TEmployeeBll
    {
        public static TEmployeeBll Instance
        {
            get
            {
                return SingletonProvider<TEmployeeBll>.Instance;
            }
        }
        public int Insert(TEmployeeModel visitor)
        {
            // Returns the value InsertIdentityBy gives for the "empid" identity column.
            return TEmployeeDal.Instance.InsertIdentityBy(visitor, "empid");
        }
        public string Delete()
        {
            var resultNum = 0;
            string message = "DeleteFailed";
            // Suppress keeps these deletes out of any ambient transaction, so each statement
            // stands even when Complete is skipped.
            using (var ts = new TransactionScope(TransactionScopeOption.Suppress))
            {
                //先删除临时权限所需的相关数据
                var lsGroupD = CompetenceGroupDDal.Instance.GetAll(" and remark ='临时权限组'");
                foreach (var tempGroupD in lsGroupD)
                {
                    resultNum = CompetenceListDDal.Instance.DeleteWhere(" and CompetenceGroupDID = " + tempGroupD.CompetenceGroupDID);
                    resultNum = EmpCompetenceListDal.Instance.DeleteWhere(" and CompetenceGroupDID = " + tempGroupD.CompetenceGroupDID);
                }
                resultNum = CompetenceGroupDDal.Instance.DeleteWhere(" and remark ='临时权限组'");
                // resultNum ends up as this last delete's count, so success depends only on
                // whether any CompetenceGroup row matched the remark.
                resultNum = CompetenceGroupDal.Instance.DeleteWhere(" and remark ='临时权限组'");
                if (resultNum > 0)
                {
                    ts.Complete();
                }

            }
            if (resultNum > 0) message = "DeleteSuccess";
            return (new JsonMessage { Message = message, Success = resultNum > 0 }).ToString();
        }

        public void Delete(List<int> visitorIds)
        {
            TEmployeeDal.Instance.Delete(visitorIds);
        }

        public int GetTodayCount()
        {
            // The text comparison against today's date (with no time part) counts entries since
            // local midnight. The scalar is cast directly to int.
            string sql = string.Format("select count(1) from T_Employee where EnterDate >= '{0}'", DateTime.Now.ToString("yyyy-MM-dd"));
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }
        public int GetStayCount()
        {
            // A visitor with no ReturnDate is counted as still on site.
            string sql = "select count(1) from T_Employee where ReturnDate is null";
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }
        public TEmployeeModel GetByID(int empID)
        {
            return TEmployeeDal.Instance.GetWhere(string.Format(" AND EmpID={0}", empID)).FirstOrDefault();
        }
        public TEmployeeModel GetByIDCard(string idCard)
        {
            // The card number is quoted with its single quotes doubled. When several rows share
            // the card, the one with the highest EmpID is returned, or null if none match.
            return TEmployeeDal.Instance.GetWhere(string.Format(" AND IDCard='{0}'", (idCard ?? string.Empty).Replace("'", "''"))).OrderByDescending(x => x.EmpID).FirstOrDefault();
        }
        /// <summary>
        /// 获取新生成的访问者编号
        /// 规则：当前日期拼接当前编号，类似如下的yyyymmddxxxx（年月日+流水号）
        /// </summary>
        /// <returns></returns>
        public string GetNewVisitorNo()
        {
            string year = Convert.ToString(System.DateTime.Now.Year);
            // Prefixing "00" gives TString.right enough characters even for a one-digit month, so
            // month 3 is first "003".
            string month = TString.right("00" + System.DateTime.Now.Month, 2);
            string day = TString.right("00" + System.DateTime.Now.Day, 2);
            string templateNumber = year + month + day;
            // The LIKE prefix selects numbers issued on the same day, and the descending text sort
            // puts the greatest one first.
            DataTable dtUserNew = DataBaseCom._db.ExecuteDataTable(" select Top 1 Empno from t_employee  where empno like '" + templateNumber.Trim() + "%' order by empno desc ");
            string serialNumber = "0000";
            if (dtUserNew != null && dtUserNew.Rows.Count > 0)
            {
                try
                {
                    // The last four characters of the top Empno are used as the serial. Any
                    // failure, and the case of no rows, leaves the serial at "0000".
                    serialNumber = TString.right(ConvertHelper.ToString(dtUserNew.Rows[0]["empno"], "", CharOption.None), 4);
                }
                catch (Exception ex)
                {
                    serialNumber = "0000";
                }
            }
            // The day prefix is joined to whatever TString.numIncre returns for the four-character
            // serial.
            return templateNumber + TString.numIncre(serialNumber);
        }

        public void UpdatePublicGroupId(int empId, int groupDid)
        {
            // Writes the groupDid argument into CompetenceGroupId for the given EmpID.
            string sql = string.Format("UPDATE T_Employee SET CompetenceGroupId={0} WHERE EmpID={1}", groupDid, empId);
            DataBaseCom._db.ExecuteNonQuery(sql);
        }
    }
}
