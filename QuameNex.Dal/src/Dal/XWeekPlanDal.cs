/*
 * Lists weekly patrol plans, resolving each weekday's class ID to its class name for display.
 */
using System;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
namespace QuameNex.Dal
{
    public class XWeekPlanDal : BaseRepository<XWeekPlanModel>
    {
        public static XWeekPlanDal Instance
        {
            get
            {
                return SingletonProvider<XWeekPlanDal>.Instance;
            }
        }

        public DataTable GetXWeekPlanList()
        {
            try
            {
                // One left join per weekday column W1–W6 and W0 turns each ID into a ClassName; an
                // empty or unmatched day shows '休息' instead of NULL.
                string sql = @"select x.ID,x.PlanName,ISNULL(a.ClassName,'休息') W1,ISNULL(b.ClassName,'休息') W2,ISNULL(c.ClassName,'休息') W3,ISNULL(d.ClassName,'休息') W4,ISNULL(e.ClassName,'休息') W5,ISNULL(f.ClassName,'休息') W6,ISNULL(g.ClassName,'休息') W0 from XWeekPlan x 
                                    left join XClassSet a on x.W1 = a.ClassID 
                                    left join XClassSet b on x.W2 = b.ClassID 
                                    left join XClassSet c on x.W3 = c.ClassID 
                                    left join XClassSet d on x.W4 = d.ClassID 
                                    left join XClassSet e on x.W5 = e.ClassID 
                                    left join XClassSet f on x.W6 = f.ClassID
                                    left join XClassSet g on x.W0 = g.ClassID
                                    order by id ";

                return DataBaseCom._db.ExecuteDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
