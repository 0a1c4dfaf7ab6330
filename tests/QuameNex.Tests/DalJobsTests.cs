using System.Linq;
using QuameNex.Common.Data;
using QuameNex.Dal;
using QuameNex.Model;
using Xunit;

namespace QuameNex.Tests
{
    public class DalJobsTests
    {
        public DalJobsTests() { TestDb.Start(); }

        static System.Data.DataTable Q(string sql, object p = null) => DataBaseCom._db.ExecuteDataTable(sql, p);
        static int Exec(string sql, object p = null) => DataBaseCom._db.ExecuteNonQuery(sql, p);

        [Fact]
        public void D1_patrol_setup()
        {
            var ln = XLineNameDal.Instance;
            int id = ln.GetMaxID();
            Assert.Equal(1, ln.InsertXLineName(id.ToString(), "J14线A", "J14点1", "2", "0"));
            XLinePointDal.Instance.Insert(new XLinePointModel { LineID = id, LineName = "J14线A", PointTime = 5 });
            XLinePointDal.Instance.Insert(new XLinePointModel { LineID = id, LineName = "J14线A", PointTime = 7 });
            Assert.Equal(id + 1, ln.GetMaxID());
            Assert.Equal(12, XLinePointDal.Instance.GetAllTime(id.ToString()));
            Assert.Equal(-1, XLinePointDal.Instance.GetAllTime("-5"));
            Assert.Equal(2, XLinePointDal.Instance.UpdatePointName("J14线B", id.ToString()));
            Assert.Equal(1, ln.UpdateXLineName("J14线B", "J14点1", "2", "12", id.ToString()));
            Assert.Equal("12", Q("select AllTime from XLineName where LineID=@id", new { id }).Rows[0][0].ToString());
            Assert.Throws<System.Data.SqlClient.SqlException>(() => ln.InsertXLineName(id.ToString(), "dup", "", "0", "0"));

            var cs = XClassSetDal.Instance;
            int c1 = cs.GetMaxID();
            Assert.Equal(1, cs.InsertXClassSet("J14早班", "J14线B", "08:00", "09:00", "12", "5", c1.ToString()));
            Assert.Equal(1, cs.UpdateXClassSet("J14线B", "08:30", "09:30", "12", "5", c1.ToString()));
            Assert.Equal(c1 + 1, cs.GetMaxID());
            XWeekPlanDal.Instance.Insert(new XWeekPlanModel { PlanName = "J14计划", W1 = c1, W2 = -1 });
            var plan = XWeekPlanDal.Instance.GetXWeekPlanList().Select("PlanName='J14计划'")[0];
            Assert.Equal("J14早班", plan["W1"]);
            Assert.Equal("休息", plan["W2"]);

            XsearchPointDal.Instance.Insert(new XsearchPointModel { PointName = "J14点1", ContrlID = -14, ReaderID = 1, Adr = "东门" });
            var pts = XsearchPointDal.Instance.GetXsearchPointList().Select("PointName='J14点1'");
            Assert.Single(pts);
            Assert.Equal("东门", pts[0]["Adr"]);
        }

        [Fact]
        public void D2_patrol_results()
        {
            foreach (var s in new[] { "正常巡检", "正常巡检", "漏检" })
            {
                XunDataDal.Instance.Insert(new XunDataModel { EmpName = "J14甲", CardID = "J14C1", state = s });
                XunDataXDal.Instance.Insert(new XunDataXModel { EmpName = "J14乙", CardID = "J14C2", state = s });
            }
            var r = XunDataDal.Instance.GetXunDataSummary(" and CardID='J14C1'").Rows[0];
            Assert.Equal(("J14甲", 2, 1), ((string)r["EmpName"], System.Convert.ToInt32(r["NormalX"]), System.Convert.ToInt32(r["NoX"])));
            r = XunDataDal.Instance.GetXunDataSummaryX(" and CardID='J14C2'").Rows[0];
            Assert.Equal(("J14乙", 2, 1), ((string)r["EmpName"], System.Convert.ToInt32(r["NormalX"]), System.Convert.ToInt32(r["NoX"])));

            Exec("insert into DBrushRecordX(CardID,ContrlID,ReaderID,BrushTime) values('J14C1',1,1,'2026-01-01 08:00:00'),('J14C2',1,2,'2026-01-01 08:01:00')");
            Assert.Single(DBrushRecordXDal.Instance.GetTop1());
        }

        [Fact]
        public void D3_patrol_schedules()
        {
            int pr = QuameNex_PatrolRouteDal.Instance.Insert(new QuameNex_PatrolRouteModel { PR_Name = "J14路线", PR_Code = "J14R", PR_Remark = "夜巡" });
            int w = QuameNex_ScheduleInfoDal.Instance.Insert(new QuameNex_ScheduleInfoModel { Schedule_MON = "1", Schedule_FRI = "1", W_OR_D = "0" });
            int d = QuameNex_ScheduleInfoDal.Instance.Insert(new QuameNex_ScheduleInfoModel { W_OR_D = "1" });
            QuameNex_ScheduleDateDal.Instance.Insert(new QuameNex_ScheduleDateModel { Schedule_ID = d, Schedule_Date = "2026-05-01" });
            QuameNex_ScheduleDateDal.Instance.Insert(new QuameNex_ScheduleDateModel { Schedule_ID = d, Schedule_Date = "2026-05-02" });
            QuameNex_ScheduleInfoDetailDal.Instance.Insert(new QuameNex_ScheduleInfoDetailModel { Schedule_ID = w, PR_ID = pr, Begin_Day = 0, Begin_Time = "22:00", End_Day = 1, End_Time = "02:00", Route_Time = 30, Patrol_Count = 2 });

            Assert.Equal("星期一 星期五 ", QuameNex_ScheduleInfoDal.Instance.GetPatrolday(w.ToString()));
            Assert.Equal("2026-05-01 2026-05-02 ", QuameNex_ScheduleInfoDal.Instance.GetPatrolday(d.ToString()));
            Assert.Equal("", QuameNex_ScheduleInfoDal.Instance.GetWORD("-1"));
            Assert.Equal("", QuameNex_ScheduleInfoDal.Instance.GetPatrolday("-1"));

            var row = QuameNex_ScheduleInfoDetailDal.Instance.GetListBySchedule_ID(w.ToString()).Rows[0];
            Assert.Equal(("J14路线", "当天 22:00", "第二天 02:00"), ((string)row["PR_Name"], (string)row["Begin_Time"], (string)row["End_Time"]));
        }
    }
}
