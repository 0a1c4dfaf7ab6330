/*
 * Runs the data-access singletons against a live database. Each test writes rows through
 * repository Insert calls or raw SQL. It then reads them back through the query methods and
 * asserts on counts, joined columns, ordering and text formatting. The static helpers wrap
 * DataBaseCom._db for ad-hoc SQL, and Back checks that an inserted model comes back unchanged.
 * Tests tag their rows with J14 text and negative ids and filter on those. Tests that change the
 * static LoginUtil user or role save it first and restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Common.Data;
using QuameNex.Dal;
using QuameNex.Model;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Dal.Access684;
using QuameNex.Dal.Map;
using QuameNex.Dal.Report;
using QuameNex.Dal.Visitor;
using QuameNex.Model.Map;
using Xunit;

namespace QuameNex.Tests
{
    public class DalJobsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every Fact, so TestDb.Start runs before each test.
        /// </summary>
        public DalJobsTests() { TestDb.Start(); }

        /// <summary>
        /// Runs any SQL on the shared DataBaseCom._db connection. The optional anonymous object
        /// supplies the @-named parameters.
        /// </summary>
        static DataTable Q(string sql, object p = null) => DataBaseCom._db.ExecuteDataTable(sql, p);
        /// <summary>
        /// Returns the affected-row count that ExecuteNonQuery reports.
        /// </summary>
        static int Exec(string sql, object p = null) => DataBaseCom._db.ExecuteNonQuery(sql, p);
        /// <summary>
        /// Takes the first cell of the first row as an int. A query that returns no rows throws on
        /// Rows[0] instead of yielding a default.
        /// </summary>
        static int Id(string sql, object p = null) => Convert.ToInt32(Q(sql, p).Rows[0][0]);
        /// <summary>
        /// Lets LINQ run over a DataTable, whose row collection is not generic.
        /// </summary>
        static IEnumerable<DataRow> Rows(DataTable t) => t.Rows.Cast<DataRow>();
        /// <summary>
        /// Adds a device whose name and serial are both sn, then looks its DeviceID up by serial.
        /// It numbers the doors from 1 in argument order, so Dev("S", "a", "b") gives door 1 "a"
        /// and door 2 "b".
        /// </summary>
        static int Dev(string sn, params string[] doors)
        {
            Exec("insert into DeviceList(DeviceName,DeviceSerialNumber) values(@sn,@sn)", new { sn });
            int dev = Id("select DeviceID from DeviceList where DeviceSerialNumber=@sn", new { sn });
            for (int i = 0; i < doors.Length; i++) Exec("insert into DoorList(DeviceID,DoorNo,DoorName) values(@dev,@no,@name)", new { dev, no = i + 1, name = doors[i] });
            return dev;
        }
        /// <summary>
        /// Inserts m, fetches the row by the key Insert returns, and requires the fetched object to
        /// match every member of m. Members that m leaves at default must therefore also come back
        /// at default.
        /// </summary>
        static void Back<T>(BaseRepository<T> dal, T m) where T : class => Assert.Equivalent(m, dal.Get(dal.Insert(m)));

        [Fact]
        public void D1_patrol_setup()
        {
            // XLinePoint rows hold the points of a line, and XLineName holds one row per line.
            var lp = XLinePointDal.Instance;
            var ln = XLineNameDal.Instance;
            // GetMaxID is used as the id for the next line. After one insert it must equal id + 1,
            // which is the next free id.
            int id = ln.GetMaxID();
            Assert.Equal(1, ln.InsertXLineName(id.ToString(), "J14线A", "J14点1", "2", "0"));
            Back(lp, new XLinePointModel { LineID = id, LineName = "J14线A", PointName = "J14点1", PointTime = 5 });
            // This second point has no PointName. It exists only so the duration total covers two
            // rows.
            lp.Insert(new XLinePointModel { LineID = id, LineName = "J14线A", PointTime = 7 });
            Assert.Equal(id + 1, ln.GetMaxID());
            // GetAllTime sums PointTime over the line's points: 5 + 7 = 12. An unknown line gives
            // 0, not null or an exception.
            Assert.Equal(12, lp.GetAllTime(id.ToString()));
            Assert.Equal(0, lp.GetAllTime("-5"));
            // Despite its name, UpdatePointName rewrites LineName on every point of the line. That
            // is why it reports 2 rows.
            Assert.Equal(2, lp.UpdatePointName("J14线B", id.ToString()));
            Assert.All(lp.GetWhere(new { LineID = id }), x => Assert.Equal("J14线B", x.LineName));
            Back(XCheckTimeDal.Instance, new XCheckTimeModel { CheckTime = "08:30" });
            Assert.Equal(1, ln.UpdateXLineName("J14线B", "J14点1", "2", "12", id.ToString()));
            // Reusing an existing line id makes the database reject the insert, so the duplicate
            // surfaces as SqlException.
            Assert.Throws<System.Data.SqlClient.SqlException>(() => ln.InsertXLineName(id.ToString(), "dup", "", "0", "0"));

            var cs = XClassSetDal.Instance;
            // Same pattern as the line ids. The value read before the insert becomes the class-set
            // id, and afterwards the next id is one higher.
            int c1 = cs.GetMaxID();
            Assert.Equal(1, cs.InsertXClassSet("J14早班", "J14线B", "08:00", "09:00", "12", "5", c1.ToString()));
            Assert.Equal(1, cs.UpdateXClassSet("J14线B", "08:30", "09:30", "12", "5", c1.ToString()));
            Assert.Equal(c1 + 1, cs.GetMaxID());
            // W1 points at the new class set, and -1 in a weekday column marks a day with no
            // class.
            XWeekPlanDal.Instance.Insert(new XWeekPlanModel { PlanName = "J14计划", W1 = c1, W2 = -1 });
            // GetXWeekPlanList resolves the weekday columns to display text. DataTable.Select
            // filters with a DataColumn expression, not with SQL.
            var plan = XWeekPlanDal.Instance.GetXWeekPlanList().Select("PlanName='J14计划'")[0];
            // A class id becomes the class name, and -1 becomes the fixed text "休息".
            Assert.Equal(("J14早班", "休息"), (plan["W1"], plan["W2"]));

            // ContrlID -14 keeps this point away from real controllers. Only Adr is checked after
            // the read-back.
            XsearchPointDal.Instance.Insert(new XsearchPointModel { PointName = "J14点1", ContrlID = -14, ReaderID = 1, Adr = "东门" });
            var pts = XsearchPointDal.Instance.GetXsearchPointList().Select("PointName='J14点1'");
            Assert.Equal("东门", Assert.Single(pts)["Adr"]);
        }

        [Fact]
        public void D2_patrol_results()
        {
            // Two normal results and one of the other state, written once to each of the two
            // result tables.
            foreach (var s in new[] { "正常巡检", "正常巡检", "漏检" })
            {
                XunDataDal.Instance.Insert(new XunDataModel { EmpName = "J14甲", CardID = "J14C1", state = s });
                XunDataXDal.Instance.Insert(new XunDataXModel { EmpName = "J14乙", CardID = "J14C2", state = s });
            }
            // GetXunDataSummary appends its argument to its own WHERE clause, so the filter must
            // start with " and ". It groups per employee and counts states: NormalX = 2, NoX = 1.
            var r = XunDataDal.Instance.GetXunDataSummary(" and CardID='J14C1'").Rows[0];
            Assert.Equal(("J14甲", 2, 1), ((string)r["EmpName"], Convert.ToInt32(r["NormalX"]), Convert.ToInt32(r["NoX"])));
            // The X variant reads the second table, so J14C2's rows appear here and not in the
            // first summary.
            r = XunDataDal.Instance.GetXunDataSummaryX(" and CardID='J14C2'").Rows[0];
            Assert.Equal(("J14乙", 2, 1), ((string)r["EmpName"], Convert.ToInt32(r["NormalX"]), Convert.ToInt32(r["NoX"])));

            Back(DBrushRecordXDal.Instance, new DBrushRecordXModel { CardID = "J14C1", ContrlID = 1, ReaderID = 1, BrushTime = "2026-01-01 08:00:00" });
            Back(DBrushRecordXDal.Instance, new DBrushRecordXModel { CardID = "J14C2", ContrlID = 1, ReaderID = 2, BrushTime = "2026-01-01 08:01:00" });
            // Two records were added, but GetTop1 must yield exactly one, the first card's.
            Assert.Equal("J14C1", Assert.Single(DBrushRecordXDal.Instance.GetTop1()).CardID);
            // The XD table gets only a round trip. Nothing else reads it here.
            Back(DBrushRecordXDDal.Instance, new DBrushRecordXDModel { CardID = "J14C3", ContrlID = 2, ReaderID = 1, BrushTime = "2026-01-01 08:02:00" });
        }

        [Fact]
        public void D3_patrol_schedules()
        {
            var sd = QuameNex_ScheduleDateDal.Instance;
            var si = QuameNex_ScheduleInfoDal.Instance;
            // Insert returns the new key, which the detail rows below use as PR_ID.
            int pr = QuameNex_PatrolRouteDal.Instance.Insert(new QuameNex_PatrolRouteModel { PR_Name = "J14路线", PR_Code = "J14R", PR_Remark = "夜巡" });
            // W_OR_D "0" marks a weekly schedule whose days come from the
            // Schedule_MON..Schedule_SUN flags.
            int w = si.Insert(new QuameNex_ScheduleInfoModel { Schedule_Name = "J14周排班", Schedule_MON = "1", Schedule_FRI = "1", W_OR_D = "0" });
            Assert.Equal("J14周排班", si.Get(w).Schedule_Name);
            Back(QuameNex_PatrolRouteDetailDal.Instance, new QuameNex_PatrolRouteDetailModel { PR_ID = pr, PointID = 3, SortNo = 1 });
            // W_OR_D "1" marks a date-based schedule. Its days are the ScheduleDate rows added
            // next.
            int d = si.Insert(new QuameNex_ScheduleInfoModel { W_OR_D = "1" });
            sd.Insert(new QuameNex_ScheduleDateModel { Schedule_ID = d, Schedule_Date = "2026-05-01" });
            sd.Insert(new QuameNex_ScheduleDateModel { Schedule_ID = d, Schedule_Date = "2026-05-02" });
            // End_Day 1 makes the patrol run past midnight into the next day.
            QuameNex_ScheduleInfoDetailDal.Instance.Insert(new QuameNex_ScheduleInfoDetailModel { Schedule_ID = w, PR_ID = pr, Begin_Day = 0, Begin_Time = "22:00", End_Day = 1, End_Time = "02:00", Route_Time = 30, Patrol_Count = 2 });

            // For weekly schedules GetPatrolday lists the flagged weekday names in week order,
            // each followed by a space. That trailing space is part of the expected value.
            Assert.Equal("星期一 星期五 ", si.GetPatrolday(w.ToString()));
            // For date schedules it lists the stored dates in the same space-terminated form.
            Assert.Equal("2026-05-01 2026-05-02 ", si.GetPatrolday(d.ToString()));
            // An unknown schedule id gives "" from both lookups, not null.
            Assert.Equal("", si.GetWORD("-1"));
            Assert.Equal("", si.GetPatrolday("-1"));

            // The detail query joins the route to fetch PR_Name and renders the day offsets as
            // text.
            var row = QuameNex_ScheduleInfoDetailDal.Instance.GetListBySchedule_ID(w.ToString()).Rows[0];
            // Begin_Day 0 gets the "当天 " prefix and End_Day 1 gets "第二天 ", each put before the
            // stored time.
            Assert.Equal(("J14路线", "当天 22:00", "第二天 02:00"), ((string)row["PR_Name"], (string)row["Begin_Time"], (string)row["End_Time"]));
        }

        [Fact]
        public void D4_meetings()
        {
            var mr = MReasonsDal.Instance;
            var md = MMeetDal.Instance;
            // GetMaxMeetNo proposes the next meeting number as a seven-digit zero-padded string,
            // so "0000041" would be followed by "0000042".
            string no1 = md.GetMaxMeetNo();
            md.Insert(new MMeetModel { MeetNo = no1, MeetTitle = "J14周会", StartTime = new DateTime(2026, 6, 1, 9, 0, 0), EndTime = new DateTime(2026, 6, 1, 10, 0, 0), Readername = "J14会议室" });
            string no2 = md.GetMaxMeetNo();
            Assert.Equal((int.Parse(no1) + 1).ToString().PadLeft(7, '0'), no2);
            md.Insert(new MMeetModel { MeetNo = no2, MeetTitle = "J14月会", StartTime = new DateTime(2026, 6, 2, 9, 0, 0), EndTime = new DateTime(2026, 6, 2, 10, 0, 0), Readername = "J14会议室" });
            // GetList aliases the meeting table as a, so the raw filter must use a.MeetTitle.
            Assert.Equal(2, md.GetList(" and a.MeetTitle like 'J14%'").Rows.Count);
            // GetMeets looks for clashes in one room inside a time window. The 9:00–10:00 meeting
            // falls inside the 8:00–23:00 window, while the next day's meeting does not.
            var meets = md.GetMeets("2026-06-01 08:00:00", "2026-06-01 23:00:00", "2026-06-01 08:00:00", "J14会议室", "");
            Assert.Equal("J14周会", Assert.Single(Rows(meets))["MeetTitle"]);
            // a meeting that encloses the whole window clashes too
            Assert.Equal("J14周会", Assert.Single(Rows(md.GetMeets("2026-06-01 09:15:00", "2026-06-01 09:45:00", "2026-06-01 09:15:00", "J14会议室", "")))["MeetTitle"]);
            // Select("1=1") only turns the rows into an array. Excluding meeting no1, the single
            // start time expected is the second meeting's, on day 2.
            Assert.Single(md.GetStartTime("2026-06-01 00:00:00", no1).Select("1=1"), r => Convert.ToDateTime(r[0]).Day == 2);

            // Reasons are keyed by meeting number plus employee number, so IsExists is false until
            // InsertNo runs.
            Assert.False(mr.IsExists(no1, "J14E1"));
            Assert.Equal(1, mr.InsertNo(no1, "J14E1", "出差", "0"));
            Assert.True(mr.IsExists(no1, "J14E1"));
            // UpdateOrderData overwrites the reason of the existing row and does not add a second
            // row.
            Assert.Equal(1, mr.UpdateOrderData(no1, "J14E1", "病假"));
            Assert.Equal("病假", mr.GetReasonByWhere(no1, "J14E1"));
            // An employee with no reason row gets "" rather than null.
            Assert.Equal("", mr.GetReasonByWhere(no1, "J14E2"));
            // InsertH reports one row written for the meeting/employee pair.
            Assert.Equal(1, MHolidayDal.Instance.InsertH(no1, "J14E1"));
            MMeetCardDal.Instance.Insert(new MMeetCardModel { MeetNo = no1, CardID = "J14C1" });
            MEmployeeDal.Instance.Insert(new MEmployeeModel { MeetNo = no1, EmpNo = "J14E1" });
            MLogListDal.Instance.Insert(new MLogListModel { MeetNo = no1, EmpNo = "J14E1", CardID = "J14C1", LogTime = new DateTime(2026, 6, 1, 9, 1, 0) });
            // GetWhere filters on the anonymous object's properties as column equality.
            Assert.Single(MLogListDal.Instance.GetWhere(new { MeetNo = no1 }));
        }

        [Fact]
        public void D5_elevator()
        {
            var dev = TKDevListDal.Instance;
            // GetContrlID proposes the next controller id as a three-digit zero-padded string, for
            // example "007" then "008".
            string c1 = dev.GetContrlID();
            dev.Insert(new TKDevListModel { ContrlID = c1, MacID = "J14MAC1" });
            string c2 = dev.GetContrlID();
            Assert.Equal((int.Parse(c1) + 1).ToString().PadLeft(3, '0'), c2);
            dev.Insert(new TKDevListModel { ContrlID = c2, MacID = "J14MAC2" });
            // GetCountBy counts devices by MacID, so an unused MAC gives 0.
            Assert.Equal(1, dev.GetCountBy("J14MAC1"));
            Assert.Equal(0, dev.GetCountBy("J14MAC9"));

            int m = TKDWMasterDal.Instance.Insert(new TKDWMasterModel { dwmName = "J14时段" });
            // Two detail rows, dwNo 0 and 1, both copying the master's name.
            for (int d = 0; d < 2; d++)
                TKDWDetailDal.Instance.Insert(new TKDWDetailModel { dwmID = m, dwmName = "J14时段", dwNo = d, dw01 = "08:00-18:00" });
            // UpdateTKDWDetail renames dwmName on every detail row of the master, hence 2.
            Assert.Equal(2, TKDWMasterDal.Instance.UpdateTKDWDetail("J14时段B", m.ToString()));
            var det = TKDWDetailSelectDal.Instance.GetTKDWDetailBydwmID(m.ToString());
            // The select DAL returns the details in dwNo order and shows dwNo 0 and 1 as "一" and
            // "二".
            Assert.Equal(new[] { "一", "二" }, det.Select(x => x.dwNo));
            Assert.All(det, x => Assert.Equal("J14时段B", x.dwmName));

            // Values are positional: CompetenceGroupDID -1401, then group 1. The follow-up query
            // reads those two columns by name.
            Exec("insert into CompetenceGroupD_TK values(-1401, 1)");
            // UpdateBy takes the new elevator group first and the CompetenceGroupDID second.
            Assert.Equal(1, CompetenceGroupD_TKDal.Instance.UpdateBy(7, "-1401"));
            Assert.Equal("7", Q("select TKCompetenceGroupID from CompetenceGroupD_TK where CompetenceGroupDID=-1401").Rows[0][0].ToString());

            Exec("insert into Employee(EmpNo,EmpName,DptName,CardID) values('J14E5','J14张三','J14部','J14CARD5')");
            var rl = TKRecordListDal.Instance;
            // A card found in Employee fills EmpName and DptName from that row.
            Assert.Equal(1, rl.AddToTKRecordList("J14CARD5", c1, "梯控1", "1", "2026-03-01 08:00:00", "刷卡"));
            // The same card, device and time again adds nothing and reports 0.
            Assert.Equal(0, rl.AddToTKRecordList("J14CARD5", c1, "梯控1", "1", "2026-03-01 08:00:00", "刷卡"));
            // A card with no employee is still recorded, and both name columns get "临时卡".
            Assert.Equal(1, rl.AddToTKRecordList("J14CARD6", c1, "梯控1", "1", "2026-03-05 08:00:00", "刷卡"));
            var recs = Q("select EmpName,DptName from TKRecordList where DevID=@c1 order by EventTime", new { c1 });
            Assert.Equal(new object[] { "J14张三", "J14部", "临时卡", "临时卡" }, Rows(recs).SelectMany(r => r.ItemArray));
            // The day clear removes records before the given time. Only the earlier record goes,
            // and the later one stays.
            Assert.Equal(1, rl.ClearTKRecordListByDay("2026-03-02 00:00:00"));
            Assert.Equal(1, rl.GetCount("J14CARD6", c1, "2026-03-05 08:00:00"));
            // ClearTKRecordList empties the whole table, so Count drops to 0.
            rl.ClearTKRecordList();
            Assert.Equal(0, rl.Count());

            Back(TKFFloorDal.Instance, new TKFFloorModel { FloorNo = 1, FloorName = "J14一楼" });
            Back(TKFFloorDal.Instance, new TKFFloorModel { FloorNo = 2, FloorName = "J14二楼" });
            // The largest ID is the floor added last, as long as IDs grow with each insert.
            int f = TKFFloorDal.Instance.GetAll().Max(x => x.ID);
            Back(TKZFloorDal.Instance, new TKZFloorModel { FloorNo = 1, FloorName = "J14一楼" });
            Back(TKConfigDal.Instance, new TKConfigModel { ConfigName = "J14配置", ConfigValue = "1" });
            Back(TKDHDetailDal.Instance, new TKDHDetailModel { ContrlID = c1, FloorNo = 1, FloorName = "J14一楼" });
            Back(TKLogListDal.Instance, new TKLogListModel { LogTime = "2026-03-01 08:00:00", Content = "J14日志" });
            Assert.Equal(1, TKFFloorDal.Instance.Delete(f));
        }

        [Fact]
        public void D6_menu_and_role_grants()
        {
            var gr = QuameNex_MenuGrantDal.Instance;
            var bt = QuameNex_ButtonsDal.Instance;
            var mg = QuameNex_MenuGroupDal.Instance;
            var ml = QuameNex_MenuListDal.Instance;
            int g = mg.Insert(new QuameNex_MenuGroupModel { MenuGroupName = "J14组", MenuGroupEName = "J14G", SortNum = 1, Status = 1 });
            int m1 = ml.Insert(new QuameNex_MenuListModel { GroupID = g, MenuName = "J14菜单1", SortNum = 1, Status = 1 });
            int m2 = ml.Insert(new QuameNex_MenuListModel { GroupID = g, MenuName = "J14菜单2", SortNum = 2, Status = 1 });
            int b1 = bt.Insert(new QuameNex_ButtonsModel { ButtonName = "J14新增", ButtonEName = "Add" });
            int b2 = bt.Insert(new QuameNex_ButtonsModel { ButtonName = "J14删除", ButtonEName = "Del" });
            var mb = QuameNex_MenuButtonsDal.Instance;
            // MenuAddButton reports how many button rows it wrote for the menu.
            Assert.Equal(2, mb.MenuAddButton(new List<string> { b1.ToString(), b2.ToString() }, m1.ToString()));
            // The call replaces the menu's buttons rather than adding to them. Afterwards only b2
            // remains, as the next assertion shows.
            Assert.Equal(1, mb.MenuAddButton(new List<string> { b2.ToString() }, m1.ToString()));
            Assert.Equal(new[] { "J14删除" }, bt.GetButtonsByMenuId(m1.ToString()).Select(x => x.ButtonName));
            mb.MenuAddButton(new List<string> { b1.ToString(), b2.ToString() }, m2.ToString());

            const int role = -1406;
            // A grant ties role, group, menu and button together. The role-scoped queries below
            // are all derived from this one row.
            gr.Insert(new QuameNex_MenuGrantModel { RoleID = role, GroupID = g, MenuID = m2, ButtonID = b1 });
            // GetCountBy counts grants for the role within a group. An unknown group gives 0.
            Assert.Equal(1, gr.GetCountBy(role, g.ToString()));
            Assert.Equal(0, gr.GetCountBy(role, "-1"));
            Assert.Equal("J14组", Assert.Single(mg.GetAllBy(role)).MenuGroupName);
            Assert.Equal("J14G", Assert.Single(mg.GetByRole(role.ToString())).MenuGroupEName);
            Assert.Equal(1, mg.GetCountByRole(role.ToString()));
            Assert.Equal(m2, Assert.Single(ml.GetMenuListByRole(role)).KeyId);
            // The string overload narrows the role's menus to one group.
            Assert.Single(ml.GetMenuListByRole(role.ToString(), g.ToString()));
            Assert.Equal("J14菜单2", Assert.Single(ml.GetListBy(role.ToString(), g.ToString())).MenuName);
            Assert.Equal("J14新增", Assert.Single(bt.GetButtonsByRole(role, m2)).ButtonName);
            // GrantDal joins grants to menu and button so that one row carries the menu name,
            // button name and English tag.
            var ga = Assert.Single(GrantDal.Instance.GetListBy(role.ToString(), g.ToString()));
            Assert.Equal(("J14菜单2", "J14新增", "Add"), (ga.MenuName, ga.ButtonName, ga.ButtonEName));

            // LoginUtil._user and roleID are static and shared with other tests. They are saved
            // here and put back in finally even if an assertion fails.
            var (u, r) = (LoginUtil._user, LoginUtil.roleID);
            try
            {
                // An admin user sees every menu of the group and every button on the menu,
                // whatever the grants say.
                LoginUtil._user = new User { IsAdmin = true };
                Assert.Equal(2, ml.GetListByGroupID(g).Count());
                Assert.Equal(2, mb.GetListByMenuID(m2).Count());
                (LoginUtil._user, LoginUtil.roleID) = (new User { IsAdmin = false }, role);
                // A non-admin with roleID set sees only menus granted to that role, so m1 is
                // hidden.
                Assert.Equal(m2, Assert.Single(ml.GetListByGroupID(g)).KeyId);
                // a button the role holds on another menu is not shown on this one
                gr.Insert(new QuameNex_MenuGrantModel { RoleID = role, GroupID = g, MenuID = m1, ButtonID = b2 });
                // Only b1 remains for m2, because the b2 grant is filed under m1.
                Assert.Equal(b1, Assert.Single(mb.GetListByMenuID(m2)).ButtonId);
            }
            finally { (LoginUtil._user, LoginUtil.roleID) = (u, r); }

            // Sys_Button rows attach to a navigation entry through Sys_NavButtons. GetButtonsBy
            // reads them by NavID.
            int sb = ButtonDal.Instance.Insert(new Sys_Button { ButtonText = "J14按钮", ButtonTag = "add", Sortnum = 1 });
            Exec("insert into Sys_NavButtons(NavID,ButtonID,Sortnum) values(-1406,@sb,1)", new { sb });
            Assert.Equal("J14按钮", Assert.Single(ButtonDal.Instance.GetButtonsBy(-1406)).ButtonText);
            SysRolesMonitorDal.Instance.Insert(new SysRolesMonitorModel { RoleID = role, IsMonitor = 1, MapFunction = 1 });
            // The monitor flag written for the role reads back through a plain column filter.
            Assert.Equal(1, Assert.Single(SysRolesMonitorDal.Instance.GetWhere(new { RoleID = role })).IsMonitor);
        }

        [Fact]
        public void D7_dictionaries_and_alarm_appearance()
        {
            var dic = DicDal.Instance;
            // This relies on the seeded categories: InputEvent has KeyId 10, and a category with
            // KeyId 15 exists.
            int cat = DicCategoryDal.Instance.GetWhere(new { Code = "InputEvent" }).Single().KeyId;
            Assert.Equal((10, 15), (cat, DicCategoryDal.Instance.Get(15).KeyId));
            int cat2 = DicCategoryDal.Instance.Insert(new DicCategory { Code = "J14Cat", Title = "J14类" });
            dic.Insert(new Dic { CategoryId = cat, Code = "1401", Title = "J14门被撬", Sortnum = 2, Status = 1 });
            dic.Insert(new Dic { CategoryId = cat, Code = "1402", Title = "J14胁迫", Sortnum = 1, Status = 1 });
            // In J14Cat, J14B is inactive (Status 0). ParentId splits the entries into parent 0
            // and parent 5.
            dic.Insert(new Dic { CategoryId = cat2, Code = "J14A", Title = "J14甲", Status = 1, ParentId = 0 });
            dic.Insert(new Dic { CategoryId = cat2, Code = "J14B", Title = "J14乙", Status = 0, ParentId = 5 });
            dic.Insert(new Dic { CategoryId = cat2, Code = "J14C", Title = "J14丙", Status = 1, ParentId = 5 });
            // The English table holds a translation only for J14A, so the English list has a
            // single entry.
            Exec("insert into Sys_Dics_en(CategoryId,Code,Title,Status) values(@cat2,'J14A','J14 A',1)", new { cat2 });
            // In category 15, J14F is active and J14G is inactive, which decides GetCodeByCode
            // below.
            Exec("insert into Sys_Dics(CategoryId,Code,Title,Status) values(15,'J14F',' ',1),(15,'J14G',' ',0)");
            // The alarm settings for the two event codes. Color and Level are stored as given, and
            // 1402 has empty sound and guidance.
            Exec("insert into QuameNex_AlarmSets(AlarmID,Color,Sound,Guidance,[Level]) values(1401,'255','a.wav','报警',1),(1402,'0','','',0)");

            // GetListBy(categoryId) keeps only active entries: 3 minus inactive J14B = 2. Adding a
            // parent id keeps only active children of parent 5.
            Assert.Equal(2, dic.GetListBy(cat2).Count());
            Assert.Equal("J14丙", Assert.Single(dic.GetListBy(cat2, 5)).Title);
            // The lookups by category id string, by category code and GetDicListBy all include the
            // inactive entry, hence 3.
            Assert.Equal(3, dic.GetListBycategoryID(cat2.ToString()).Count());
            Assert.Equal(3, dic.GetListBy("J14Cat").Count());
            Assert.Equal("J14B", dic.GetDic("J14乙").Rows[0]["Code"]);
            Assert.Equal(3, dic.GetDicListBy("J14Cat").Count());
            Assert.Equal("J14 A", Assert.Single(dic.GetDicEnListBy("J14Cat")).Title);
            // GetDicListBy1 orders by Sortnum, so 1402 (sort 1) comes before 1401 (sort 2). The
            // StartsWith filter only drops the seeded InputEvent rows from the comparison.
            Assert.Equal(new object[] { "1402", "1401" }, Rows(dic.GetDicListBy1("InputEvent")).Select(r => r["Code"]).Where(x => x.ToString().StartsWith("140")));
            Assert.Equal("J14门被撬", dic.GetDicsByCode("1401"));
            // J14A exists only under J14Cat, and GetDicsByCode returns "" for it. So that lookup
            // does not search every category.
            Assert.Equal("", dic.GetDicsByCode("J14A"));

            // UpdateAlart takes the color, the sound, the event code, the guidance and the level.
            // The null sound reads back as "" through ToString.
            Assert.Equal(1, dic.UpdateAlart(65280, null, "1401", "请核实", 3));
            var al = dic.GetAlarmByEventType("1401").Rows[0];
            Assert.Equal(("J14门被撬", "65280", "", "请核实", "3"), ((string)al["Title"], al["Color"].ToString(), al["Sound"].ToString(), al["Guidance"].ToString(), al["Level"].ToString()));
            // GetAlartInfo joins the alarm settings to the dictionary title of each AlarmID.
            Assert.Equal("J14门被撬", dic.GetAlartInfo().Select("AlarmID=1401")[0]["Title"]);
            Assert.Equal("65280", dic.GetColorByCode("1401"));
            Assert.Equal("", dic.GetSoundByCode("1402"));
            // An event code with no settings row updates nothing.
            Assert.Equal(0, dic.UpdateAlart(1, "", "-9", "", 0));
            Assert.Equal(2, dic.GetAlarmEventTypes().Select("AlarmID in (1401,1402)").Length);
            // GetCodeByCode returns the code only for an active category-15 entry. The inactive
            // J14G gives "".
            Assert.Equal("J14F", dic.GetCodeByCode("J14F"));
            Assert.Equal("", dic.GetCodeByCode("J14G"));

            Exec("insert into DeviceList(DeviceName,DeviceSerialNumber,LockCount,UserInCount) values('J14控制器','J14SN',4,8)");
            int dev = Id("select DeviceID from DeviceList where DeviceSerialNumber='J14SN'");
            Exec("insert into DoorList(DeviceID,DoorNo,DoorName) values(@dev,1,'J14门1'),(@dev,2,'J14门2')", new { dev });
            Exec("insert into DevicePortList(DeviceSerialNumber,PortNo,InEnable,InFunctionID,OutEnable,OutFunctionID) values('J14SN',3,1,2,0,4)");
            // DoorCount is counted from DoorList, 2 here. LockCount and UserInCount come straight
            // from the device row: 2/4/8.
            var c = dic.GetDeviceListCountBy(dev).Rows[0];
            Assert.Equal("2/4/8", c["DoorCount"] + "/" + c["LockCount"] + "/" + c["UserInCount"]);
            // The port lookup goes from the device id to its serial number, then picks the port
            // number. An unconfigured port 9 yields no rows.
            Assert.Equal("4", dic.GetDeviceProtListBy(dev, 3).Rows[0]["OutFunctionID"].ToString());
            Assert.Equal(0, dic.GetDeviceProtListBy(dev, 9).Rows.Count);
        }

        [Fact]
        public void D8_visitor_reservations_wechat_and_types()
        {
            var ev = EmpCompetenceListForVisitorDal.Instance;
            var vr = QuameNexVisitorReservationDal.Instance;
            vr.Insert(new QuameNexVisitorReservationModel { EmpID = "J14V1", EmpName = "J14访客甲", IDCard = "J14ID1", AccessPerson = "J14李", Pnum = 2 });
            vr.Insert(new QuameNexVisitorReservationModel { EmpID = "J14V2", EmpName = "J14访客乙", IDCard = "J14ID2", AccessPerson = "J14李", Pnum = 1 });
            // GetAllData appends the raw " and ..." filter to its WHERE clause.
            Assert.Equal(2, vr.GetAllData(" and AccessPerson='J14李'").Rows.Count);
            Assert.Equal(0, vr.GetComingByEmpID("J14V1"));
            // UpdateComing needs both the name and the ID card to match. The wrong card changes 0
            // rows and leaves the flag unset.
            Assert.Equal(1, vr.UpdateComing("J14访客甲", "J14ID1"));
            Assert.Equal(0, vr.UpdateComing("J14访客甲", "J14ID2"));
            Assert.Equal(1, vr.GetComingByEmpID("J14V1"));
            // UpdateComingByEmpID marks arrival using EmpID alone.
            Assert.Equal(1, vr.UpdateComingByEmpID("J14V2"));
            Assert.Equal(1, vr.GetComingByEmpID("J14V2"));

            // AddVisitorType returns the new ID, so two adds in a row differ by 1. A name that
            // already exists returns 0 and adds nothing.
            int t1 = vr.AddVisitorType("J14面试");
            int t2 = vr.AddVisitorType("J14送货");
            Assert.Equal(t1 + 1, t2);
            Assert.Equal(0, vr.AddVisitorType("J14面试"));
            Assert.Equal(1, vr.UpdateVisitorType(new QuameNex.Model.Visitor.VisitorType { ID = t2, Name = "J14快递" }));
            vr.SetDefaultVisitorType(t1);
            // Only one type stays default. Setting t2 clears t1, as the (name, IsDefault) pairs
            // show.
            vr.SetDefaultVisitorType(t2);
            var types = vr.GetAllVititorTypes().Where(x => x.ID == t1 || x.ID == t2).ToList();
            Assert.Equal(new[] { ("J14面试", false), ("J14快递", true) }, types.Select(x => (x.Name, x.IsDefault)));
            Assert.Equal(1, vr.DeleteVisitorType(t1));
            Assert.DoesNotContain(vr.GetAllVititorTypes(), x => x.ID == t1);

            QuameNexVisitorReservationWeiXinDal.Instance.Insert(new QuameNex.Model.Visitor.QuameNexVisitorReservationWeiXinModel { EmpID = "J14W1", EmpName = "J14微信客" });
            Assert.Single(QuameNexVisitorReservationWeiXinDal.Instance.GetWhere(new { EmpID = "J14W1" }));

            var oa = Employee_OAuthDal.Instance;
            Assert.False(oa.IsWeXinOAuthExisted("J14openid1"));
            // SaveEmpOAuth takes its own Id, the employee id, the WeChat open id and a flag. The
            // apostrophe in the second open id must survive the round trip.
            oa.SaveEmpOAuth("J14oa1", -1408, "J14openid1", 0);
            oa.SaveEmpOAuth("J14oa2", -1408, "J14openid'2", 1);
            Assert.True(oa.IsWeXinOAuthExisted("J14openid1"));
            Assert.Equal(2, oa.GetEmployee_OAuthByEmpID(-1408).Rows.Count);
            Assert.Equal("J14oa2", oa.GetEmployee_OAuthByWeXinOAuth("J14openid'2").Rows[0]["Id"]);
            // Saving again under an Id that already exists throws.
            Assert.ThrowsAny<Exception>(() => oa.SaveEmpOAuth("J14oa1", -1408, "x", 0));

            Exec("insert into PhoneRecord(EmpID,Phone,CreateDate) values(-1408,'139','2026-02-01 10:00:00'),(-1408,'138','2026-02-03 10:00:00')");
            // GetData filters by employee and by CreateDate inside the range. The later record
            // falls outside, so only "139" is returned.
            Assert.Equal("139", Rows(PhoneRecordDal.Instance.GetData(-1408, "2026-02-01", "2026-02-02")).Single()["Phone"]);

            VisitorOtherDoorDal.Instance.Insert(new QuameNex.Model.Visitor.VisitorOtherDoorModel { VisitorID = -1408, DoorID = 3 });
            Assert.Single(VisitorOtherDoorDal.Instance.GetWhere(new { VisitorID = -1408 }));
            ev.Insert(new EmpCompetenceListForVisitorModel { EmployeeID = -1408, CompetenceGroupDID = 1, CardNo = "J14VC" });
            Assert.Equal("J14VC", Assert.Single(ev.GetWhere(new { EmployeeID = -1408 })).CardNo);
        }

        [Fact]
        public void D9_emap_devices_and_warnings()
        {
            var tree = EmapTreeCaiDal.Instance;
            // The parent -1409 keeps this tree apart from any existing maps.
            int root = tree.Insert(new EmapTreeCaiModel { Mapname = "J14总图", MapparentID = -1409, SortNum = 1 });
            int a = tree.Insert(new EmapTreeCaiModel { Mapname = "J14一层", MapparentID = root, SortNum = 2 });
            int b = tree.Insert(new EmapTreeCaiModel { Mapname = "J14二层", MapparentID = root, SortNum = 1 });
            // GetChildren orders by SortNum, so b (1) comes before a (2).
            Assert.Equal(new[] { b, a }, tree.GetChildren(root).Select(x => x.MapID));
            // The first argument is the new parent and the second is the map to move. Afterwards a
            // hangs under b.
            Assert.Equal(1, tree.UpdateEmapTreeCai(b.ToString(), a.ToString()));
            Assert.Equal(a, Assert.Single(tree.GetChildren(b)).MapID);

            var dev = EmapDeviceCaiDal.Instance;
            dev.Insert(new EmapDeviceCaiModel { m_iNo_map = a, name = "J14门1", m_iType = 1, m_iX = 10, m_iY = 20 });
            dev.Insert(new EmapDeviceCaiModel { m_iNo_map = a, name = "J14门2", m_iType = 1, m_iX = 30, m_iY = 40 });
            Assert.Equal(2, dev.GetListBy(a.ToString()).Count());
            // GetListByTwo filters by map id and device name. A name not on the map gives an empty
            // list, not null.
            Assert.Equal(30, Assert.Single(dev.GetListByTwo(a.ToString(), "J14门2")).m_iX);
            Assert.Empty(dev.GetListByTwo(a.ToString(), "J14门3"));
            // The _Modify DAL reads and writes the same rows that the plain device DAL reads back
            // below.
            var mod = EmapDeviceCaiDal_Modify.Instance.GetWhere(new { m_iNo_map = a, name = "J14门1" }).Single();
            mod.m_iX = 99;
            Assert.Equal(1, EmapDeviceCaiDal_Modify.Instance.Update(mod));
            Assert.Equal(99, dev.Get(mod.ID).m_iX);

            WarnInfoDal.Instance.Insert(new WarnInfoModel { WarnTime = "2026-01-01 00:00:00", Content = "J14告警" });
            Assert.Single(WarnInfoDal.Instance.GetWhere(new { Content = "J14告警" }));
        }

        [Fact]
        public void D10_record_views_and_exports()
        {
            // The employee copies DptID and DptName from the new department through insert…select.
            Exec("insert into Department(DptNo,DptName) values('J14D10','J14十部')");
            Exec(@"insert into Employee(EmpNo,EmpName,DptID,DptName,CardID,IDCard,Phone) select 'J14E10','J14王五',DptID,DptName,'J14C10','J14ID10','13900' from Department where DptNo='J14D10'");
            int emp = Id("select EmpID from Employee where EmpNo='J14E10'");
            // Dev uses the serial as the device name, so the view's DeviceName is "J14SN10".
            int dev = Dev("J14SN10", "J14大门");
            // The same pair of records goes into both record tables: IoType 1 in the morning and
            // IoType 2 in the evening.
            foreach (var t in new[] { "DeviceRecordS", "DeviceRecordH" })
                Exec("insert into " + t + "(DeviceSerialNumber,DoorNo,CardID,EmpID,EmpName,DptName,RecordTime,EventType,EventName,IoType) values('J14SN10',1,'J14C10',@emp,'J14王五','J14十部','2026-04-01 08:00:00',1410,'刷卡开门',1),('J14SN10',1,'J14C10',@emp,'J14王五','J14十部','2026-04-01 18:00:00',1410,'刷卡开门',2)", new { emp });

            var s = vDeviceRecordS684Dal.Instance.GetAllData(" and CardID='J14C10' order by RecordTime");
            Assert.Equal(2, s.Rows.Count);
            // The S view joins the employee (EmpNo, Phone), the device and the door.
            // RecordTypeName equals the stored event name.
            Assert.Equal(("J14E10", "J14SN10", "J14大门", "刷卡开门", "13900"), ((string)s.Rows[0]["EmpNo"], (string)s.Rows[0]["DeviceName"], (string)s.Rows[0]["DoorName"], (string)s.Rows[0]["RecordTypeName"], (string)s.Rows[0]["Phone"]));
            var h = vDeviceRecordH684Dal.Instance.GetAllData(" and CardID='J14C10' and IoType=2");
            // RecordTime comes back in the stored text form, and only the IoType 2 row matches.
            Assert.Equal("2026-04-01 18:00:00", Assert.Single(Rows(h))["RecordTime"]);

            var ed = vEmployeeDetailsDal.Instance.GetWhere(new { EmpNo = "J14E10" }).Single();
            Assert.Equal(("J14D10", "J14十部"), (ed.DptNo, ed.DptName));

            // The permission chain has three links. CompetenceList ties group -1410 to door 1 of
            // the device, CompetenceListD ties detail -1410 to that group, and EmpCompetenceList
            // ties the employee to the detail.
            Exec("insert into CompetenceList(CompetenceGroupID,DeviceID,ValidDoorNo) values(-1410,@dev,1)", new { dev });
            Exec("insert into CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) values(-1410,-1410,@dev)", new { dev });
            Exec("insert into EmpCompetenceList(EmployeeID,CompetenceGroupDID,CardNo) values(@emp,-1410,'J14C10')", new { emp });
            // vPersonToDoor follows that chain from the employee to the door name, device name and
            // card number.
            var pd = vPersonToDoorDal.Instance.GetWhere(new { EmpID = emp }).Single();
            Assert.Equal(("J14大门", "J14SN10", "J14C10"), (pd.DoorName, pd.DeviceName, pd.CardNo));

            Assert.Equal("J14大门", DoorList_WithRecordIDDal.Instance.GetWhere(new { DeviceID = dev }).Single().DoorName);
            VlogsDal.Instance.Insert(new VlogsModel { LogTime = "2026-04-01", Content = "J14日志" });
            Assert.Single(VlogsDal.Instance.GetWhere(new { Content = "J14日志" }));
        }

        [Fact]
        public void D11_logs_print_phone_doors_cash_boxes_fingers()
        {
            var pi = Print_ItemListDal.Instance;
            var ld = QuameNex.Dal.SystemLog.LogDetailDal.Instance;
            // Three detail rows under three negative log ids, so deletions can be checked per id.
            foreach (int log in new[] { -14111, -14112, -14113 })
                ld.Insert(new LogDetailModel { LogId = log, FieldName = "EmpName", OldValue = "甲", NewValue = "乙" });
            Assert.Equal("乙", Assert.Single(ld.GetBy(-14111)).NewValue);
            // DeleteBy parses a comma-separated id list. Spaces and a trailing comma are
            // tolerated, and the two listed logs are removed.
            Assert.Equal(2, ld.DeleteBy("-14111, -14112,"));
            Assert.Empty(ld.GetBy(-14112));
            // Text that is not an integer fails parsing with FormatException before anything runs.
            // The -14113 row is still there afterwards.
            Assert.Throws<FormatException>(() => ld.DeleteBy("-14113;drop table Employee"));
            Assert.Single(ld.GetBy(-14113));
            var alog = new CompetenceListAuthorityLogModel { Content = "J14", CreateBy = -1411, CreateDate = new DateTime(2026, 1, 1, 8, 0, 0) };
            Back(CompetenceListAuthorityLogDal.Instance, alog);
            // The key is read from the model after Back, so this depends on Insert storing the new
            // key in the model.
            int al = alog.Id;
            Assert.Equal(1, CompetenceListAuthorityLogDal.Instance.Delete(al));
            // Get returns null for a deleted key rather than throwing.
            Assert.Null(CompetenceListAuthorityLogDal.Instance.Get(al));

            int tpl = Print_TemplateDal.Instance.Insert(new Print_Template { Name = "J14工牌", Content = "<xml/>" });
            pi.Insert(new Print_ItemList { TemplateID = tpl, Name = "姓名", Content = "EmpName" });
            pi.Insert(new Print_ItemList { TemplateID = tpl, Name = "照片", Content = "Photo" });
            Assert.Equal(2, pi.GetWhere(new { TemplateID = tpl }).Count());
            Assert.Equal("J14工牌", Print_TemplateDal.Instance.Get(tpl).Name);

            int door = Id("select DoorID from DoorList where DeviceID=@d", new { d = Dev("J14SN11", "J14电话门") });
            SysPhoneDoorsDal.Instance.Insert(new SysPhoneDoorsModel { PhoneNum = "J14-13800", DoorID = door });
            // DoorID -1 matches no door, yet the entry must still be listed.
            SysPhoneDoorsDal.Instance.Insert(new SysPhoneDoorsModel { PhoneNum = "J14-13801", DoorID = -1 });
            // DataRow column lookup ignores case when nothing matches exactly, so "phonenum" finds
            // the column. The expected order is 13800 first, then 13801.
            var pd = Rows(SysPhoneDoorsDal.Instance.GetList()).Where(r => r["phonenum"].ToString().StartsWith("J14-")).ToList();
            // The door-less entry gives DBNull for DoorName, so GetList must keep rows with no
            // matching door.
            Assert.Equal(new object[] { "J14电话门", DBNull.Value }, pd.Select(r => r["DoorName"]));

            var ch = ChestRecordsDal.Instance;
            ch.Insert(new ChestRecordsModel { DeviceSerialNumber = "J14SN11", DoorNo = 1, INTime = "2026-01-01 08:00:00", DealStatus = "未处理", IsEnd = true });
            int c2 = ch.Insert(new ChestRecordsModel { DeviceSerialNumber = "J14SN11", DoorNo = 1, INTime = "2026-01-02 08:00:00", DealStatus = "未处理", IsEnd = true });
            // GetDeviceInfoBy returns a single row per serial and door: the later of the two
            // records. A door with no records gives an empty table.
            var top = ch.GetDeviceInfoBy("J14SN11", "1");
            Assert.Equal((c2, "2026-01-02 08:00:00"), (Convert.ToInt32(Assert.Single(Rows(top))["ChestID"]), (string)top.Rows[0]["INTime"]));
            Assert.Equal(0, ch.GetDeviceInfoBy("J14SN11", "2").Rows.Count);
            // UpdateChest also sets DealStatus to "中心处理" and IsEnd to false, besides the time and
            // TimeOut it receives.
            Assert.Equal(1, ch.UpdateChest(c2, "2026-01-02 09:00:00", "60"));
            var cr = ch.Get(c2);
            Assert.Equal(("中心处理", false, "60"), (cr.DealStatus, cr.IsEnd, cr.TimeOut));

            FingerDeviceDal.Instance.Insert(new FP1DeviceModel { DevIP = "127.0.0.14", AreaCode = 1, MacID = "J14FP" });
            Assert.Equal("127.0.0.14", Assert.Single(FingerDeviceDal.Instance.GetWhere(new { MacID = "J14FP" })).DevIP);
            // The parking model writes to the employee table and reads IsPark back as true.
            int emp = EmployeeParkDal.Instance.Insert(new EmployeeModel_Park { EmpNo = "J14P1", EmpName = "J14车主", CarNo = "粤B14", IsPark = true });
            Assert.True(EmployeeParkDal.Instance.Get(emp).IsPark);
        }

        [Fact]
        public void X1_role_data_scopes()
        {
            var rd = RoleDal.Instance;
            // The roles form a chain: top has operator 0, mid reports to top, and low reports to
            // mid.
            int top = rd.Insert(new Role { RoleName = "J14总管", RoleOperatorID = 0 });
            int mid = rd.Insert(new Role { RoleName = "J14主管", RoleOperatorID = top });
            int low = rd.Insert(new Role { RoleName = "J14组员", RoleOperatorID = mid });
            var sub = rd.GetRoles(top);
            // GetRoles(top) returns every role below top, not only direct children, each with its
            // operator's name. The expected order is low, then mid.
            Assert.Equal(new[] { (low, "J14主管"), (mid, "J14总管") }, sub.Select(x => (x.KeyId, x.RoleOperatorName)));
            // Id 0 is not a role but still returns all roles, low among them.
            Assert.Contains(rd.GetRoles(0), x => x.KeyId == low && x.RoleOperatorName == "J14主管");
            Assert.Empty(rd.GetRoles(low));

            // ExecuteFiledValue gives "" when no role is default. The previous default is restored
            // only if one existed.
            string prev = DataBaseCom._db.ExecuteFiledValue("select KeyId from Sys_Roles where IsDefault=1");
            Assert.Equal(1, rd.SetDefaultRole(mid));
            // SetDefaultRole leaves exactly one role with IsDefault = 1.
            Assert.Equal(new[] { mid }, rd.GetWhere(new { IsDefault = 1 }).Select(x => x.KeyId));
            if (prev != "") rd.SetDefaultRole(int.Parse(prev));

            // Entries that are not numbers are skipped, so "3, x,4" stores 3 and 4. An empty list
            // stores nothing and returns 0.
            Assert.Equal(2, rd.SetAreas(mid, "3, x,4"));
            Assert.Equal(0, rd.SetAreas(mid, ""));
            Assert.Equal(1, rd.SetMaps(mid, "7"));
            Assert.Equal(2, rd.SetDepartments(mid, "5,6"));
            // Each getter joins the stored ids with commas. GetDepIDs and GetDptIDs read the same
            // department rows.
            Assert.Equal(("3,4", "7", "5,6", "5,6"), (rd.GetAreaIDs(mid), rd.GetMapIDs(mid), rd.GetDepIDs(mid), rd.GetDptIDs(mid)));
            // The Clear methods report the number of rows removed: 2, 1 and 2.
            Assert.Equal(2, rd.ClearAreasBy(mid));
            Assert.Equal(1, rd.ClearMapsBy(mid));
            Assert.Equal(2, rd.ClearDepartmentsBy(mid));
            Assert.Equal(("", "", ""), (rd.GetAreaIDs(mid), rd.GetMapIDs(mid), rd.GetDepIDs(mid)));

            Assert.Equal(1, rd.AddMonitor(mid, 1, 0, 1, 0, 1));
            var mon = rd.GetMonitor(mid).Rows[0];
            // The flags are read back by column name, because the argument order of AddMonitor
            // differs from the column names.
            Assert.Equal("1/0/1", mon["BatchRemoteDoor"] + "/" + mon["RequestDoor"] + "/" + mon["IsMonitor"]);

            // GetRoleIDs accepts a comma list of quoted names, with or without the N prefix, and
            // returns the ids comma-joined. The test sorts them because no order is promised.
            Assert.Equal(top + "," + low, string.Join(",", rd.GetRoleIDs("'J14总管', N'J14组员'").Split(',').OrderBy(int.Parse)));
            Assert.Equal("", rd.GetRoleIDs("'J14无'"));
            // Names without quotes, or anything besides quoted names, are rejected with
            // ArgumentException before a query is built.
            Assert.Throws<ArgumentException>(() => rd.GetRoleIDs("J14总管"));
            Assert.Throws<ArgumentException>(() => rd.GetRoleIDs("'J14总管') or 1=1 --"));
        }

        [Fact]
        public void X2_user_extras()
        {
            var ud = UserDal.Instance;
            int boss = ud.Insert(new User { UserName = "J14boss", PassWord = "p0", TrueName = "J14老板", AddTime = new DateTime(2026, 1, 1) });
            // r2 hangs under r1, so a user holding role r1 also sees users of role r2.
            int r1 = RoleDal.Instance.Insert(new Role { RoleName = "J14X2根" });
            int r2 = RoleDal.Instance.Insert(new Role { RoleName = "J14X2子", RoleOperatorID = r1 });
            var ids = new List<int>();
            foreach (var (n, r) in new[] { ("J14u1", r1), ("J14u2", r2), ("J14u3", r2), ("J14u4", r1) })
            {
                // All four users name boss as their operator. That is what resolves
                // UserOperatorName on the page.
                int id = ud.Insert(new User { UserName = n, PassWord = "pw" + n, UserOperatorID = boss, AllowLockCount = 3, AddTime = new DateTime(2026, 1, 2) });
                ud.AddUserTo(id, r);
                ids.Add(id);
            }
            int saved = LoginUtil.roleID;
            try
            {
                LoginUtil.roleID = r1;
                // GetJsonData takes the page number, the page size and a raw " AND ..." filter,
                // and returns the total match count through count. Under r1 and its child all four
                // users match.
                var page = ud.GetJsonData(1, 2, "", out int count);
                Assert.Equal(4, count);
                // With roleID r1 the pages run by descending key: page 1 holds ids[3], ids[2] and
                // page 2 holds ids[1], ids[0].
                Assert.Equal(new[] { ids[3], ids[2] }, page.Select(x => x.KeyId));
                Assert.Equal(("J14boss", 3), (page[0].UserOperatorName, page[0].AllowLockCount));
                Assert.Equal(new[] { ids[1], ids[0] }, ud.GetJsonData(2, 2, "", out count).Select(x => x.KeyId));
                LoginUtil.roleID = 0;
                // roleID 0 lifts the role restriction. The name filter keeps the four users, and
                // page 2 of size 1 must be J14u2.
                page = ud.GetJsonData(2, 1, " AND UserName like 'J14u%'", out count);
                Assert.Equal(4, count);
                Assert.Equal(("J14u2", "J14boss"), (Assert.Single(page).UserName, page[0].UserOperatorName));
                // No match gives an empty page and a count of 0.
                Assert.Empty(ud.GetJsonData(1, 10, " AND UserName='J14none'", out count));
                Assert.Equal(0, count);
            }
            finally { LoginUtil.roleID = saved; }

            // UpdateOptions creates the option if it is missing and overwrites it if present,
            // returning 1 both times.
            Assert.Equal(1, ud.UpdateOptions("J14ReqOpenSound", "a.wav"));
            Assert.Equal(1, ud.UpdateOptions("J14ReqOpenSound", "b.wav"));
            Assert.Equal("b.wav", ud.GetReqOpenSound("J14ReqOpenSound"));
            Assert.Equal("", ud.GetReqOpenSound("J14none"));

            Assert.Equal(1, ud.UpdateUserConfig(ids[0], "{\"theme\":\"J14\"}"));
            Assert.Equal("{\"theme\":\"J14\"}", ud.Get(ids[0]).ConfigJson);
            Assert.Equal(1, ud.UpdateUserCardID(ids[0].ToString(), "J14CARD"));
            Assert.Equal("J14u1", ud.GetUserNameByCardID("J14CARD"));
            Assert.Equal("", ud.GetUserNameByCardID("J14nocard"));
            var fp = new byte[] { 1, 4, 0, 9 };
            Assert.Equal(1, ud.UpdateUserFGPhoto(ids[1].ToString(), fp));
            // GetFGPhoto returns the raw column value, so the stored bytes come back as a byte
            // array.
            Assert.Equal(fp, (byte[])ud.GetFGPhoto("J14u2"));
            // GetUserNameByFGPhoto finds a user by exact byte content.
            Assert.Equal("J14u2", ud.GetUserNameByFGPhoto(fp));
            Assert.Equal(1, ud.UpdateNULLUserFGPhoto(ids[1].ToString()));
            // After the clear the column holds DBNull, while an unknown user gives null. Callers
            // can tell the two cases apart.
            Assert.Equal(DBNull.Value, ud.GetFGPhoto("J14u2"));
            Assert.Null(ud.GetFGPhoto("J14none"));
            // GetCountBy takes the password first and the user name second.
            Assert.Equal(1, ud.GetCountBy("pwJ14u3", "J14u3"));
            Assert.Equal("pwJ14u3", ud.GetPassword("J14u3"));
            Assert.Equal("", ud.GetPassword("J14none"));

            // GetCountByTableName reports 1 when the named table exists and 0 when it does not.
            Assert.Equal(1, ud.GetCountByTableName("Sys_Users"));
            Assert.Equal(0, ud.GetCountByTableName("J14NoTable"));
            Assert.NotEmpty(ud.GetDataBase().Rows[0]["name"].ToString());
        }

        [Fact]
        public void X3_alarm_acknowledgement_and_record_extras()
        {
            var rs = DeviceRecordSDal.Instance;
            int dev = Dev("J14SNX3", "J14考勤门", "J14普通门");
            // Only the first door gets CheckFlag, and that flag drives GetKQList below.
            Exec("update DoorList set CheckFlag=1 where DoorName='J14考勤门'");
            var recs = new List<int>();
            // Two alarm records on door 1 and one on door 2, all with the same card and time.
            foreach (int door in new[] { 1, 1, 2 })
                recs.Add(rs.Insert(new DeviceRecordSModel { DeviceSerialNumber = "J14SNX3", DoorNo = door, Cardid = "J14CX3", RecordTime = "2026-05-01 08:00:00", EventName = "报警" }));
            string ids = recs[0] + "," + recs[1];
            // UpdateAlarmResult takes the operator, the state, a comma list of record ids and an
            // optional reason.
            Assert.Equal(2, rs.UpdateAlarmResult("J14操作员", "已处理", ids, "误报"));
            // The same two ids under another operator change 0 rows, so the first result stays.
            Assert.Equal(0, rs.UpdateAlarmResult("J14他人", "已处理", ids));
            // A quoted single id is also accepted.
            Assert.Equal(1, rs.UpdateAlarmResult("J14他人", "已处理", "'" + recs[2] + "'"));
            var r0 = rs.Get(recs[0]);
            Assert.Equal(("J14操作员", "已处理", "误报"), (r0.OperatorName, r0.OperatorState, r0.OpenDoorReason));
            // An id list that does not parse as integers throws FormatException.
            Assert.Throws<FormatException>(() => rs.UpdateAlarmResult("x", "y", "1) or (1=1"));
            Assert.Equal(2, rs.UpdateVideo(ids, "J14a.mp4"));
            // UpdateVideo fills VName1 and leaves VName2 empty.
            Assert.Equal(("J14a.mp4", ""), (rs.Get(recs[1]).VName1, rs.Get(recs[1]).VName2));
            // GetKQList keeps records on CheckFlag doors only: the two door-1 records, not the
            // door-2 one.
            Assert.Equal(2, rs.GetKQList(" and s.Cardid='J14CX3'").Count());

            Assert.Equal(1, rs.AddARResults("J14误报"));
            Assert.Equal(1, rs.GetARResultsCount("J14误报"));
            Assert.Single(rs.GetARResults().Select("Remark='J14误报'"));

            var dl = DoorListDal.Instance;
            int d1 = Id("select DoorID from DoorList where DoorName='J14考勤门'");
            // UpdateGateInOut stores the value for the door, and the getter returns it. An unknown
            // door gives 0.
            Assert.Equal(1, dl.UpdateGateInOut(2, d1));
            Assert.Equal(2, dl.GetGateInOutByWhere(d1));
            Assert.Equal(0, dl.GetGateInOutByWhere(-1));
            // The arguments set XFlag "1" on door 2 of the device, as the second row of
            // GetDoorXGList shows.
            Assert.Equal(1, dl.UpdateDoorXG("1", "2", dev.ToString()));
            var xg = dl.GetDoorXGList(" and DeviceID=" + dev);
            Assert.Equal(new object[] { "J14考勤门", "J14普通门" }, Rows(xg).Select(r => r["DoorName"]));
            Assert.Equal("1", xg.Rows[1]["XFlag"]);

            var cl = CardlistDal.Instance;
            Exec("insert into AllocateGrd(EmpID,CardID,CardFlag,dgmID) values(-1403,'J14AG',0,-1403)");
            // DGDetail lists controller 5 twice.
            Exec("insert into DGDetail(dgmID,CtrlID) values(-1403,5),(-1403,6),(-1403,5)");
            // GetCtrlIDByEmpID is called with the card number and returns each controller once: 5
            // and 6. The sort is there because no order is promised.
            Assert.Equal(new object[] { 5L, 6L }, Rows(cl.GetCtrlIDByEmpID("J14AG")).Select(r => Convert.ToInt64(r[0])).OrderBy(x => x).Cast<object>());
            Assert.Equal(1, cl.UpdateIsLossAllocateGrd("J14AG", 1));
            // After both calls the row holds CardFlag 1 and the new card in CardOld. The aggregate
            // joins them as "1/J14AG2".
            Assert.Equal(1, cl.DeleteIsLossAllocateGrd("J14AG2", -1403));
            Assert.Equal("1/J14AG2", Q("select CardFlag,CardOld from AllocateGrd where EmpID=-1403").Rows[0].ItemArray.Aggregate("", (a, b) => a == "" ? b.ToString() : a + "/" + b));

            Exec("insert into CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) values(-1413,-1413,@dev)", new { dev });
            EmpCompetenceListForVisitorDal.Instance.Insert(new EmpCompetenceListForVisitorModel { EmployeeID = -1413, CompetenceGroupDID = -1413, CardNo = "J14VX3", PassWord = "1" });
            // PermID is the CompetenceGroupDID of the visitor's permission row.
            Assert.Equal("-1413", cl.GetVisitorCompetenceBy("J14VX3").Rows[0]["PermID"].ToString());
            // A permission id the card does not hold deletes nothing.
            Assert.Equal(0, cl.DeleteVisitorCompetenceBy("J14VX3", -1));
            Assert.Equal(1, cl.DeleteVisitorCompetenceBy("J14VX3", -1413));
            Assert.Equal(0, cl.GetVisitorCompetenceBy("J14VX3").Rows.Count);

            const string ok = "{\"cmd\":\"reply\",\"data\":\"ok\",\"msgid\":-1413}";
            var fd = FaceDevListDal.Instance;
            // Four device replies for task -1413: a reply with data ok, ret ok, ret success and
            // ret fail.
            foreach (var m in new[] { ok, "{\"ret\":\"ok\",\"emp\":1}", "{\"ret\":\"success\"}", "{\"ret\":\"fail\"}" })
                fd.InsertQuameNex_FaceRecMsg("-1413", m, "2026-05-01 08:00:00");
            // Two of the four count as downloaded. Only the ret fail message comes back from the
            // failure query.
            Assert.Equal(2, fd.GetDownOKCountByTaskID(-1413));
            Assert.Equal("{\"ret\":\"fail\"}", Assert.Single(Rows(fd.GetDownFailCountByTaskID(-1413)))["RecMsg"]);

            Exec("insert into EmpCompetenceList(EmployeeID,CompetenceGroupDID,CardNo,IsDownload) values(-1413,1,'J14X3',1),(-1413,2,'J14X3',1)");
            // UpdateIsDownload resets IsDownload on every permission row of the employee. Both
            // rows change, and none keep IsDownload = 1.
            Assert.Equal(2, EmpCompetenceListDal.Instance.UpdateIsDownload(-1413));
            Assert.Equal("0", Q("select count(*) from EmpCompetenceList where EmployeeID=-1413 and IsDownload=1").Rows[0][0].ToString());
        }
    }
}
