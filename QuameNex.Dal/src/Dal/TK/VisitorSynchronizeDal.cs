/*
 * Keeps the VisitorSynchronize queue that records which visitor cards still need syncing.
 * SaveOrUpdate creates or resets a card's row as a pending "add" and updates the card's competence
 * end date. GetListTop1 picks one pending row (ISSynchronizeDT = 0). UpdateVisitor marks a row as
 * done, while DeleteVisitor requeues it as a "delete". Unlike the other repositories, it creates
 * its own instance lazily under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
namespace QuameNex.Dal.TK
{
    public class VisitorSynchronizeDal : BaseRepository<VisitorSynchronizeModel>
    {
        private static VisitorSynchronizeDal _instance = null;
        private static readonly object SynObject = new object();
        public static VisitorSynchronizeDal Instance
        {
            get
            {
                // Every read of Instance takes the lock; the first read creates the instance and
                // later reads return the stored one.
                lock (SynObject)
                {
                    return _instance ?? (_instance = new VisitorSynchronizeDal());
                }
            }
        }

        public IEnumerable<VisitorSynchronizeModel> GetListTop1()
        {
            // Returns one row still waiting for sync, with no ordering among the pending rows.
            string strSQL = "select top 1 * from VisitorSynchronize where ISSynchronizeDT = 0";
            return GetList(strSQL, new { });
        }
      

        public string GetMaxCardID()
        {
            // The cast makes max compare numbers rather than text, so "10" beats "9"; a
            // non-numeric CardID makes the query fail.
            string strSQL = "select max(CardID) from (SELECT CAST(CardID AS decimal) CardID FROM [VisitorSynchronize]) as vs";
           object obj= DataBaseCom._db.ExecuteScalar(strSQL);
           if (obj == null) return "0";
           return obj.ToString();
        }

        public void SaveOrUpdate(string cardID, string dgmId, string pDTime)
        {
            try
            {
                // dgmId is converted with 0 passed as the fallback; the original string, not this
                // number, is bound in the competence update below.
                int iDgmID = Common.ConvertHelper.ToInt32(dgmId, 0);
                var dtdata = GetWhere(" and CardID='" + (cardID ?? "").Replace("'", "''") + "'");
                bool isexists = GetWhere(" and CardID='" + (cardID ?? "").Replace("'", "''") + "'").Count() > 0;
                DateTime PDTimes = DateTime.Now;
                try
                {
                    // In both branches the row ends up as SynchronizeType "add" with
                    // ISSynchronizeDT false, so GetListTop1 picks it up again.
                    if (isexists)
                    {
                        VisitorSynchronizeModel mod = dtdata.FirstOrDefault();
                        mod.dgmID = iDgmID; mod.PDTime = pDTime; mod.createTime = PDTimes; mod.SynchronizeType = "add"; mod.ISSynchronizeDoor = true; mod.ISSynchronizeDT = false;
                        // The existing row is updated by its visitorid key, so its CardID is left
                        // unchanged.
                        Update(mod, "visitorid", mod.VisitorID.ToString());
                    }
                    else
                    {
                        VisitorSynchronizeModel mod = new VisitorSynchronizeModel();
                        mod.dgmID = iDgmID; mod.CardID = cardID; mod.PDTime = pDTime; mod.createTime = PDTimes; mod.SynchronizeType = "add"; mod.ISSynchronizeDoor = true; mod.ISSynchronizeDT = false;
                        // A new row gets its visitorid from the identity column.
                        InsertIdentityBy(mod, "visitorid");
                    }
                    // This runs after either branch and sets the card's competence end date to
                    // pDTime for the given group.
                    string strsql = "update EmpCompetenceList set ValidPeriodEnd=@ValidPeriodEnd where  CompetenceGroupDID=@CompetenceGroupDID and CardNo=@CardNo";
                    DataBaseCom._db.ExecuteNonQuery(strsql, new { ValidPeriodEnd = pDTime, CompetenceGroupDID = dgmId, CardNo = cardID });
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetVisitorsDevices(string dgmID)
        {
            // The IN list holds one bound parameter, so dgmID is matched as a single value;
            // distinct drops repeats, and only groups flagged IsVisitors=1 count.
            var sql = @"select distinct DeviceID from CompetenceListD a inner join CompetenceGroupD b on a.CompetenceGroupDID=b.CompetenceGroupDID where a.CompetenceGroupDID in(@CompetenceGroupDID) and  b.IsVisitors=1";
            return DataBaseCom._db.ExecuteDataTable(sql, new { CompetenceGroupDID = dgmID });
        }

        public void DeleteVisitor(long visitorID)
        {
            // The row is not removed; it is requeued as a "delete" so the next sync pass handles
            // the removal.
            var sql = "update VisitorSynchronize set SynchronizeType='delete',ISSynchronizeDT=0 where  visitorID=@visitorID";
            DataBaseCom._db.ExecuteNonQuery(sql, new {  visitorID = visitorID });
        }

        public void UpdateVisitor(long visitorID)
        {
            // Setting ISSynchronizeDT to 1 takes the row out of GetListTop1's results.
            var sql = "update VisitorSynchronize set ISSynchronizeDT=1 where  visitorID=@visitorID";
            DataBaseCom._db.ExecuteNonQuery(sql, new { visitorID = visitorID });
        }

      
    }
}
