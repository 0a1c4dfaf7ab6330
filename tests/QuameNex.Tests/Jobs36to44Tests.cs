/*
 * Integration tests that drive the business-layer singletons against one shared SQL Server
 * database opened by TestDb.Start in each class constructor. Small helpers insert rows with raw
 * SQL and read back their identity values, then each test calls Bll methods and checks their
 * return values or the table rows through direct queries. The database is not reset between tests,
 * so most rows carry a per-test prefix in serial numbers, employee numbers and names, and queries
 * filter on it. Inside a test the order of steps matters, since later assertions read rows written
 * by earlier calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Model;
using QuameNex.Bll.Access684;
using QuameNex.Common.Data;
using QuameNex.Dal.Access684;
using QuameNex.Model;
using QuameNex.Model.Access684;
using QuameNex.Model.Face;
using QuameNex.Model.Report;
using QuameNex.Model.Visitor;
using QuameNex;
using Xunit;

namespace QuameNex.Tests
{
    public class Jobs36to44Tests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Start runs each time, but only the first
        /// call creates the database.
        /// </summary>
        public Jobs36to44Tests() { TestDb.Start(); }

        static SqlServerDatabase Db => DataBaseCom._db;
        /// <summary>
        /// The identity query runs in the same batch as the insert, so SCOPE_IDENTITY returns the
        /// id from that insert and not from one made by another scope.
        /// </summary>
        static int Id(string sql, object p = null) => Convert.ToInt32(Db.ExecuteScalar(sql + "; SELECT CAST(SCOPE_IDENTITY() AS int)", p));
        static object One(string sql, object p = null) => Db.ExecuteScalar(sql, p);

        /// <summary>A controller with doors 1..n (CheckFlag=1); returns the device id and door ids.</summary>
        static (int Dev, int[] Doors) Device(string sn, int n)
        {
            int dev = Id("INSERT INTO DeviceList(DeviceName,DeviceSerialNumber) VALUES(@sn,@sn)", new { sn });
            // Doors are numbered from 1 and named serial plus "-D" plus number, and AttendanceIO
            // alternates by parity: with n=2, door 1 gets io 1 and door 2 gets io 0.
            var doors = Enumerable.Range(1, n).Select(i => Id("INSERT INTO DoorList(DeviceID,DoorNo,DoorName,CheckFlag,AttendanceIO) VALUES(@dev,@i,@name,1,@io)",
                new { dev, i, name = sn + "-D" + i, io = i % 2 })).ToArray();
            return (dev, doors);
        }

        static int Emp(string no, string card, int dpt = 0) => Id("INSERT INTO Employee(EmpNo,EmpName,DptID,CardID,IsCheck) VALUES(@no,@name,@dpt,@card,1)",
            new { no, name = "N" + no, dpt, card });

        static int Dpt(string name) => Id("INSERT INTO Department(DptNo,DptName) VALUES(@name,@name)", new { name });

        /// <summary>
        /// Records go through DeviceRecordSBll.Add rather than raw SQL, and its return value is
        /// used as the RecordID in later lookups.
        /// </summary>
        static int Rec(string sn, int door, string card, int emp, string time, int ev = 0, string dpt = null) => DeviceRecordSBll.Instance.Add(new DeviceRecordSModel
        { DeviceSerialNumber = sn, DoorNo = door, Cardid = card, Empid = emp, RecordTime = time, EventType = ev, FunctionType = 0, DptName = dpt });

        [Fact]
        public void Job36_access_records_are_written_updated_and_looked_up()
        {
            var bll = DeviceRecordSBll.Instance;
            int r1 = Rec("J36SN", 1, "J36C1", 0, "2026-01-05 08:00:00", 19);
            int r2 = Rec("J36SN", 1, "J36C2", 0, "2026-01-05 08:00:05", 19);
            int r3 = Rec("J36SN", 1, "J36C3", 0, "2026-01-05 08:00:09", 19);
            // Consecutive ids are expected, which holds only while no other insert into
            // DeviceRecordS runs between these calls; TestDb turns off parallel test runs.
            Assert.True(r1 > 0 && r2 == r1 + 1 && r3 == r2 + 1);

            // The apostrophe and the non-ASCII text check that the event name survives quoting on
            // the way in and out.
            bll.UpdateEventName(r1, "O'Neil 开门");
            bll.UpdateIOType(r1, 1);
            // UpdatePic takes a comma-separated id list, and the count of updated rows is expected
            // to be 2, one for each id.
            Assert.Equal(2, bll.UpdatePic(r1 + "," + r2, "a.jpg", "b.jpg"));
            bll.UpdateCardId(r2, "J36C9");
            bll.UpdateTemperature(r1.ToString(), "37.9", true);
            bll.UpdateTemperature(r2.ToString(), "36.5", false);
            var m1 = bll.GetWhere(" AND RecordID=" + r1).Single();
            Assert.Equal(("O'Neil 开门", 1, "a.jpg", "b.jpg", "37.9", true), (m1.EventName, m1.IoType, m1.PName1, m1.PName2, m1.Temperature, m1.TemperatureState));
            Assert.Equal("J36C9", bll.GetWhere(" AND RecordID=" + r2).Single().Cardid);

            // the newest record of this door and event; the multi-card check counts the earlier swipes only
            Assert.Equal(r3, bll.GetLast("J36SN", "1", 19, 0).RecordID);
            // Door 2 has no record at all, so no row is returned and the result is null instead of
            // an exception.
            Assert.Null(bll.GetLast("J36SN", "2", 19, 0));
            // The expected order is newest first, and r3 itself, at exactly the given time, is
            // left out.
            Assert.Equal(new[] { r2, r1 }, bll.GetMultiCardRecords(3, "J36SN", "1", "2026-01-05 08:00:09").Select(x => x.RecordID));

            // the newer normal reading of r2 counts, not the older abnormal one of r1
            var t = bll.CountTemperature("2026-01-05", "2026-01-06");
            Assert.False(t[0]);

            int logId = bll.SaveAuthenticateLog(r3, new AuthenticateLog { user_name = "张三", user_id = "J36ID", verity_result = "1" });
            Assert.True(logId > 0);
            Assert.Equal("张三", bll.GetWhere(" AND RecordID=" + r3).Single().EmpName);
            // Relinking the log to r2 affects one row, and the stored recordId is read back as a
            // string.
            Assert.Equal(1, bll.UpdateAuthenticateLog(r2, logId));
            Assert.Equal(r2.ToString(), One("SELECT recordId FROM FaceDevAuthenticateLog WHERE Id=@logId", new { logId }));

            // DeviceRecordH is checked only through an add, a direct read and a delete, which
            // returns 1 affected row.
            int h = DeviceRecordHBll.Instance.Add(new DeviceRecordHModel { DeviceSerialNumber = "J36SN", CardID = "J36H", RecordTime = "2025-01-01 00:00:00" });
            Assert.Equal("J36H", One("SELECT CardID FROM DeviceRecordH WHERE RecordID=@h", new { h }));
            Assert.Equal(1, DeviceRecordHBll.Instance.Delete(h));

            // InsertVideoTask queues the capture, waits, then hands back the record's first video name
            Db.ExecuteNonQuery("UPDATE DeviceRecordS SET VName1='v1.mp4' WHERE RecordID=@r3", new { r3 });
            string json = DeviceTaskBll.Instance.InsertVideoTask(1, r3);
            Assert.Contains("v1.mp4", json);
            Assert.Equal(1L, Convert.ToInt64(One("SELECT COUNT(*) FROM VideoTasks WHERE SortNo=1 AND DeviceRecNo=@r3", new { r3 })));
        }

        [Fact]
        public void Job36_request_confirm_reads_the_rule_of_the_card()
        {
            // The rule chain is card → EmpCompetenceList → CompetenceGroupD (gd) →
            // CompetenceListD, which joins gd to group g on the device → CompetenceList, which
            // holds g's rule for door 1 with RequestConfirm=1.
            var (dev, _) = Device("J36RQ", 1);
            int g = Id("INSERT INTO CompetenceGroup(CompetenceGroupName) VALUES('J36G')");
            int gd = Id("INSERT INTO CompetenceGroupD(CompetenceGroupDName) VALUES('J36GD')");
            Db.ExecuteNonQuery("INSERT INTO CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) VALUES(@gd,@g,@dev)", new { gd, g, dev });
            Db.ExecuteNonQuery("INSERT INTO CompetenceList(CompetenceGroupID,DeviceID,ValidDoorNo,RequestConfirm) VALUES(@g,@dev,1,1)", new { g, dev });
            Db.ExecuteNonQuery("INSERT INTO EmpCompetenceList(CompetenceGroupDID,CardNo) VALUES(@gd,'J36RC')", new { gd });
            Assert.True(DeviceRecordSBll.Instance.IsRequestConfirm("J36RC", dev.ToString(), "1"));
            // A card with no EmpCompetenceList row never reaches a rule, so the result is false.
            Assert.False(DeviceRecordSBll.Instance.IsRequestConfirm("J36NONE", dev.ToString(), "1"));
        }

        [Fact]
        public void Job37_attendance_reports_and_holiday_calendar()
        {
            // Door 1 (io 1) and door 2 (io 0) serve later as the stay area's in and out doors.
            var (dev, doors) = Device("J37SN", 2);
            int dpt = Dpt("J37部门");
            int e1 = Emp("J37E1", "J37C1", dpt), e2 = Emp("J37E2", "J37C2", dpt);
            Rec("J37SN", 1, "J37C1", e1, "2026-02-02 08:01:00", 0, "J37部门");
            Rec("J37SN", 2, "J37C1", e1, "2026-02-02 18:01:00", 0, "J37部门");
            Rec("J37SN", 1, "J37C1", e1, "2026-02-03 08:02:00", 0, "J37部门");
            Rec("J37SN", 1, "J37C2", e2, "2026-02-02 08:30:00", 0, "J37部门");
            var bll = DeviceRecordSBll.Instance;
            // The filter fragment uses the alias E, so the Bll queries must join Employee under
            // that alias.
            const string w = " AND E.EmpNo LIKE 'J37%'";

            // one row per person and day: (E1,02-02) (E1,02-03) (E2,02-02); page 1 of size 2 holds E1's two days
            Assert.Equal(3, bll.GetCount_Attendance(w));
            var page = bll.GetPage_Attendance(w, 1, 2, "EmpNo,[Date]", "asc").ToList();
            // Paging is by person-day, but the three rows expected here are E1's three swipes on
            // E1's two days.
            Assert.Equal(3, page.Count);
            Assert.All(page, r => Assert.Equal("J37E1", r.EmpNo));
            // GetAttendance is not grouped, so all four swipes come back.
            Assert.Equal(4, bll.GetAttendance(w).Count());
            Assert.Equal(2, bll.GetAttenceCount_QHJH(w));
            // Page 2 with a page size of 1, sorted by EmpNo, is the second person, E2;
            // Substring(1) strips the "N" that Emp adds to the name.
            var q = bll.GetAttence_QHJH(w, 2, 1, "EmpNo", "asc").ToList();
            Assert.Equal("J37E2", q.Single().EmpName.Substring(1));

            int area = StayAreasBll.Instance.Add(new StayAreaModel { AreaNo = "J37A", AreaName = "J37区" }, new List<int> { doors[0] }, new List<int> { doors[1] });
            // Only swipes between 07:00 and 09:00 count, so E1's 18:01 swipe is left out: the
            // first day has E1 at 08:01 and E2 at 08:30, giving 2, and the second day has E1 at
            // 08:02, giving 1.
            var people = bll.GetAtWorkPeople(area, "2026-02-01", "2026-02-28", "07:00:00", "09:00:00", "J37部门");
            Assert.Equal(new[] { ("2026-02-02", 2), ("2026-02-03", 1) },
                people.Rows.Cast<DataRow>().Select(r => (r["RecordDate"].ToString(), Convert.ToInt32(r["PersonCount"]))).OrderBy(x => x.Item1));
            var times = bll.GetAtWorkTime(area, "2026-02-02", "2026-02-02", null, "J37E1", null);
            // The 08:01 swipe through the area's in door is expected as IoType 0 and the 18:01
            // swipe through its out door as IoType 1, which is the opposite of the doors'
            // AttendanceIO values.
            Assert.Equal(new[] { 0, 1 }, times.OrderBy(x => x.RecordTime).Select(x => x.IoType));

            // MERGE keeps the month in step with the list and leaves other months alone
            var ab = AttenceBll.Instance;
            ab.Save(209103, new List<AttenceHoliday> { new AttenceHoliday { Id = 20910315, HolidayDate = "2091-03-15" } });
            ab.Save(209104, new List<AttenceHoliday> { new AttenceHoliday { Id = 20910402, HolidayDate = "2091-04-02" }, new AttenceHoliday { Id = 20910403, HolidayDate = "2091-04-03" } });
            // The second save of the same month drops 0402, keeps 0403 and adds 0405, while the
            // earlier month's row stays.
            ab.Save(209104, new List<AttenceHoliday> { new AttenceHoliday { Id = 20910403, HolidayDate = "2091-04-03" }, new AttenceHoliday { Id = 20910405, HolidayDate = "2091-04-05" } });
            Assert.Equal(new[] { 20910315, 20910403, 20910405 }, ab.GetAll().Where(x => x.Id / 10000 == 2091).Select(x => x.Id).OrderBy(x => x));
        }

        [Fact]
        public void Job38_stay_areas_and_who_is_inside()
        {
            // Four doors sit on one controller, and a second controller with one door gives an
            // exit on another device.
            var (dev, d) = Device("J38SN", 4);
            var (dev2, d2) = Device("J38SO", 1);
            var bll = StayAreasBll.Instance;
            int a = bll.Add(new StayAreaModel { AreaNo = "J38A", AreaName = "J38宿舍" }, new List<int> { d[0], d[1] }, new List<int> { d2[0] });
            Assert.True(a > 0);
            Assert.True(bll.IsAreaNoUsed(new StayAreaModel { AreaNo = "J38A" }));
            // Passing the area's own AreaID leaves that area out of the check, so saving an area
            // under its own number is not a conflict.
            Assert.False(bll.IsAreaNoUsed(new StayAreaModel { AreaNo = "J38A", AreaID = a }));
            Assert.True(bll.IsAreaNameUsed(new StayAreaModel { AreaName = "J38宿舍" }));
            Assert.Equal(new[] { "J38SN-D1", "J38SN-D2" }, bll.GetInDoors(a).Select(x => x.DoorName).OrderBy(x => x));
            Assert.Equal("J38SO-D1", bll.GetOutDoors(a).Single().DoorName);

            var row = bll.GetPage(" AND SA.AreaNo='J38A'", 1, 10).Rows.Cast<DataRow>().Single();
            // GetPage joins each side's door names into one comma-separated string, in door-name
            // order.
            Assert.Equal(("J38SN-D1,J38SN-D2", "J38SO-D1"), (row["InDoorNames"].ToString(), row["OutDoorNames"].ToString()));
            Assert.Equal(1, bll.GetCount(" AND AreaNo='J38A'"));
            // doors of other areas are not offered
            Assert.Equal(new[] { "J38SN-D1", "J38SN-D2", "J38SN-D3", "J38SN-D4" }, bll.GetDoorsForSelect(dev.ToString(), a).Select(x => x.DoorName).OrderBy(x => x));
            int b = bll.Add(new StayAreaModel { AreaNo = "J38B", AreaName = "J38B" }, new List<int> { d[2] }, new List<int>());
            // After area b takes door 3, area a is offered its own doors 1 and 2 plus the free
            // door 4, which is 3 doors.
            Assert.Equal(3, bll.GetDoorsForSelect(dev.ToString(), a).Count);

            // Edit replaces both door lists: the in doors become door 1 only, and the out doors
            // become door 4 plus the other controller's door.
            bll.Edit(new StayAreaModel { AreaID = a, AreaNo = "J38A", AreaName = "J38宿舍2" }, new List<int> { d[0] }, new List<int> { d[3], d2[0] });
            Assert.Equal(new[] { d[3], d2[0] }.OrderBy(x => x), bll.GetOutDoors(a).Select(x => x.DoorID).OrderBy(x => x));
            Assert.Equal("J38宿舍2", bll.GetWhere(" AND AreaID=" + a).Single().AreaName);

            // E1 went in and stays, E2 went in and left by an exit door of the same controller, E3 by one of another controller
            int dpt = Dpt("J38部门");
            int e1 = Emp("J38E1", "J38C1", dpt), e2 = Emp("J38E2", "J38C2", dpt), e3 = Emp("J38E3", "J38C3", dpt);
            Rec("J38SN", 1, "J38C1", e1, "2026-03-01 20:00:00");
            Rec("J38SN", 1, "J38C2", e2, "2026-03-01 20:05:00");
            Rec("J38SN", 4, "J38C2", e2, "2026-03-01 21:00:00");
            Rec("J38SN", 1, "J38C3", e3, "2026-03-01 20:10:00");
            Rec("J38SO", 1, "J38C3", e3, "2026-03-01 21:10:00");
            // The arguments are the in-door id and a comma list of out-door ids; E2 left through
            // door 4 and E3 through the other controller's door, both of which are in the list, so
            // only E1 remains.
            var stay = DeviceRecordSBll.Instance.GetStayEmployee(d[0].ToString(), d[3] + "," + d2[0]);
            Assert.Equal("J38E1", stay.Rows.Cast<DataRow>().Single()["EmpNo"]);

            // E1's row is closed, with a span from 08:00 to 09:30 the next day, which is 1 day 1
            // hour 30 minutes; E2's row has no exit.
            Db.ExecuteNonQuery("INSERT INTO StayIORecord(AreaID,EmpID,CardID,InDoorID,INTime,OutDoorID,OutTime) VALUES(@a,@e1,'J38C1',@i,'2026-03-01 08:00:00',@o,'2026-03-02 09:30:00')", new { a, e1, i = d[0], o = d2[0] });
            Db.ExecuteNonQuery("INSERT INTO StayIORecord(AreaID,EmpID,CardID,InDoorID,INTime) VALUES(@a,@e2,'J38C2',@i,'2026-03-01 18:30:00')", new { a, e2, i = d[0] });
            // Both the closed row and the open row count toward the expected 2.
            Assert.Equal(2, bll.GetStayPeopleCount(" AND AreaID=" + a));
            var rec = bll.GetStayRecord(" AND AreaName='J38宿舍2'", 1, 10).Rows.Cast<DataRow>().ToList();
            // The open row of E2 comes first; its expected 5 hours 30 minutes equals the span from
            // 18:30 to midnight. The filter uses the area name set by Edit.
            Assert.Equal(new[] { "5小时30分钟", "1天1小时30分钟" }, rec.Select(r => r["逗留时长"].ToString()));
            // The closed row reports the exit reader of the other controller.
            Assert.Equal("J38SO-D1", rec[1]["离开逗留区域读头"]);

            bll.Delete(a);
            Assert.Empty(bll.GetWhere(" AND AreaID=" + a));
            // Delete is expected to remove the area's StayDoors and StayIORecord rows as well, so
            // the sum of both counts is zero.
            Assert.Equal(0L, Convert.ToInt64(One("SELECT COUNT(*) FROM StayDoors WHERE AreaID=@a", new { a })) + Convert.ToInt64(One("SELECT COUNT(*) FROM StayIORecord WHERE AreaID=@a", new { a })));
        }

        [Fact]
        public void Job39_head_count()
        {
            var bll = CountPeopleBll.Instance;
            // Clear empties all of EmpIOData, not only this test's rows, which is why the counts
            // start at zero.
            bll.Clear();
            Assert.Equal((0, 0, 0), (bll.GetCount(), bll.GetTodayInCount(), bll.GetTodayOutCount()));
            int dpt = Dpt("J39部门");
            int e1 = Emp("J39E1", "J39C1", dpt), e2 = Emp("J39E2", "J39C2", dpt);
            int i1 = Id("INSERT INTO EmpIOData(EmpID,CardID,IOFlag,INTime,INCount,OutCount) VALUES(@e1,'J39C1',1,'2026-04-01 08:00:00',2,1)", new { e1 });
            int i2 = Id("INSERT INTO EmpIOData(EmpID,CardID,IOFlag,OUTTime,INCount,OutCount) VALUES(@e2,'J39C2',0,'2026-04-01 09:00:00',1,1)", new { e2 });
            int i3 = Id("INSERT INTO EmpIOData(EmpID,CardID,IOFlag,INTime,INCount,OutCount) VALUES(@e2,'J39C2',1,'2026-04-01 10:00:00',1,0)", new { e2 });
            // The expected numbers: GetCount 2 matches the two rows with IOFlag 1, the in count 4
            // = 2+1+1 from INCount, and the out count 2 = 1+1+0 from OutCount.
            Assert.Equal((2, 4, 2), (bll.GetCount(), bll.GetTodayInCount(), bll.GetTodayOutCount()));
            var page = bll.GetPage(1, 10, "IOID", "asc");
            // The page holds only the two IOFlag 1 rows, i1 and i3, and its time column comes from
            // INTime.
            Assert.Equal(new[] { "2026-04-01 08:00:00", "2026-04-01 10:00:00" }, page.Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["刷卡时间"]).ToString("yyyy-MM-dd HH:mm:ss")));
            // The department name is reached through EmpID → Employee.DptID → Department.
            Assert.Equal("J39部门", page.Rows[0]["部门"]);
            bll.Delete(i1 + ",x," + i2);
            Assert.Equal(i3, Convert.ToInt32(One("SELECT IOID FROM EmpIOData")));
            bll.Clear();
            Assert.Equal(0, bll.GetCount());
        }

        [Fact]
        public void Job40_duty_days_and_on_duty_check()
        {
            var (dev, d) = Device("J40SN", 2);
            int e1 = Emp("J40E1", "J40C1"), e2 = Emp("J40E2", "J40C2");
            var bll = EmpDutyDayBll.Instance;
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // The duty runs from yesterday to tomorrow, so it covers today whatever the run date
            // is.
            var m = new EmpDutyDayMode { Empid = e1, Doorid = d[0], StartDate = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), EndDate = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") };
            Assert.True(bll.Add(m) > 0);
            int id2 = bll.Add(new EmpDutyDayMode { Empid = e2, Doorid = d[1], StartDate = "2026-01-01", EndDate = "2026-01-02" });

            // The same employee and door with an overlapping range is a conflict.
            Assert.True(bll.IsConflicted(new EmpDutyDayMode { Empid = e1, Doorid = d[0], StartDate = today, EndDate = "2099-01-01" }));
            // The same employee on a different door does not conflict.
            Assert.False(bll.IsConflicted(new EmpDutyDayMode { Empid = e1, Doorid = d[1], StartDate = today, EndDate = today }));
            // Days right after the existing range do not overlap it, so there is no conflict.
            Assert.False(bll.IsConflicted(new EmpDutyDayMode { Empid = e2, Doorid = d[1], StartDate = "2026-01-03", EndDate = "2026-01-04" }));

            const string w = " AND E.EmpNo LIKE 'J40%'";
            Assert.Equal(2, bll.Count(w));
            // The expected order puts the later-added duty, e2's, first.
            Assert.Equal(new[] { "J40E2", "J40E1" }, bll.GetPage(1, 10, w).Select(x => x.EmpNo));
            Assert.Equal("J40SN-D1", bll.GetEmpDuty(" AND E.EmpNo='J40E1'").Rows[0]["DoorName"]);

            // every card in a multi-card opening must be on duty today
            Rec("J40SN", 1, "J40C1", e1, "2026-05-01 08:00:00", 19);
            // Only e1's swipe exists on this controller, and e1 is on duty today, so the check
            // passes.
            Assert.True(bll.IsInDuty(new ReadMonitorModel { SN = "J40SN", CardID = "J40C1", CardNum = "2" }));
            Assert.False(bll.IsInDuty(new ReadMonitorModel { SN = "J40SN", CardID = "J40C2", CardNum = "1" }));
            Rec("J40SN", 1, "J40C2", e2, "2026-05-01 08:00:05", 19);
            // The check for e1 now also takes in e2's swipe, and e2 is not on duty today, so it
            // fails.
            Assert.False(bll.IsInDuty(new ReadMonitorModel { SN = "J40SN", CardID = "J40C1", CardNum = "2" }));

            Assert.Equal(1, bll.Edit(new EmpDutyDayMode { DutyID = id2, Empid = e2, Doorid = d[1], StartDate = today, EndDate = today }));
            Assert.True(bll.IsInDuty(new ReadMonitorModel { SN = "J40SN", CardID = "J40C1", CardNum = "2" }));
            Assert.Equal(1, bll.Delete(id2));
            Assert.Equal(1, bll.Count(w));
        }

        [Fact]
        public void Job41_roll_call_areas_and_emergency_groups()
        {
            var rb = RollCallAreaBll.Instance;
            int r1 = rb.Add(new RollCallArea { Name = "J41点名A" }), r2 = rb.Add(new RollCallArea { Name = "J41点名B" });
            // An id of 0 leaves no row out, so the existing name is found; passing r1 leaves r1's
            // own row out.
            Assert.True(rb.NameExists("J41点名A", 0));
            Assert.False(rb.NameExists("J41点名A", r1));
            Assert.Equal(1, rb.Edit(new RollCallArea { ID = r2, Name = "J41点名C" }));
            Assert.Equal(new[] { "J41点名A", "J41点名C" }, rb.GetWhere(" AND Name LIKE 'J41%'").Select(x => x.Name).OrderBy(x => x));
            // The task table is read straight from the DAL singleton, with no Bll step in between.
            var t = RollCallAreaDal.Instance.GetTaskTable(r2);
            Assert.Equal("J41点名C", t.Rows.Cast<DataRow>().Single()["Name"]);
            Assert.Equal(1, rb.Delete(r1));
            Assert.Single(rb.GetAll().Where(x => x.Name.StartsWith("J41")));

            var eb = EmergeGroupBll.Instance;
            int g1 = eb.Add(new EmergeGroup { Name = "J41紧急A" }), g2 = eb.Add(new EmergeGroup { Name = "J41紧急B" });
            Assert.True(eb.NameExists("J41紧急A"));
            Assert.False(eb.NameExists("J41紧急A", g1));
            // Renaming to a name with an apostrophe checks quoting, and the NameExists call on the
            // next line finds the new name.
            Assert.Equal(1, eb.Edit(new EmergeGroup { ID = g1, Name = "J41紧急'X" }));
            Assert.True(eb.NameExists("J41紧急'X"));
            var et = eb.GetTaskTable(g1);
            Assert.Equal((g1, "J41紧急'X"), (Convert.ToInt32(et.Rows[0]["ID"]), et.Rows.Cast<DataRow>().Single()["Name"].ToString()));
            Assert.Equal(1, eb.Delete(g2));
            Assert.Equal(new[] { g1 }, eb.GetWhere(" AND Name LIKE 'J41%'").Select(x => x.ID));
        }
    }

    public class Jobs42to44Tests
    {
        public Jobs42to44Tests() { TestDb.Start(); }

        /// <summary>
        /// These helpers match the first class, except that Count returns a long for COUNT(*)
        /// queries.
        /// </summary>
        static SqlServerDatabase Db => DataBaseCom._db;
        static int Id(string sql, object p = null) => Convert.ToInt32(Db.ExecuteScalar(sql + "; SELECT CAST(SCOPE_IDENTITY() AS int)", p));
        static long Count(string sql, object p = null) => Convert.ToInt64(Db.ExecuteScalar(sql, p));

        [Fact]
        public void Job42_visitor_register_extra_doors_and_id_card_sign_in()
        {
            var bll = TEmployeeBll.Instance;
            // The baseline counts are taken first because the shared database may already hold
            // visitors.
            long today = bll.GetTodayCount(), stay = bll.GetStayCount();
            string no1 = bll.GetNewVisitorNo();
            Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), no1);
            int v1 = bll.Insert(new TEmployeeModel { EmpNo = no1, EmpName = "J42访客1", IDCard = "J42ID", EnterDate = DateTime.Now, EndTime = DateTime.Now.AddHours(2) });
            string no2 = bll.GetNewVisitorNo();
            // Inserting v1 makes the next generated number exactly one higher.
            Assert.Equal(long.Parse(no1) + 1, long.Parse(no2));
            int v2 = bll.Insert(new TEmployeeModel { EmpNo = no2, EmpName = "J42访客2", IDCard = "J42ID", EnterDate = DateTime.Now, ReturnDate = DateTime.Now, EndTime = DateTime.Now });
            // v2 already has a ReturnDate, so both visitors count for today but only v1 counts as
            // staying.
            Assert.Equal((today + 2, stay + 1), ((long)bll.GetTodayCount(), (long)bll.GetStayCount()));
            Assert.Equal("J42访客1", bll.GetByID(v1).EmpName);
            // Both visitors share an id card, and the lookup is expected to return v2, the later
            // one.
            Assert.Equal(v2, bll.GetByIDCard("J42ID").EmpID);
            Assert.Null(bll.GetByIDCard("J42'none"));

            // the visitor's own public group, its rule link, extra doors and card rights go with the visitor
            int gd = Id("INSERT INTO CompetenceGroupD(CompetenceGroupDName,IsVisitors) VALUES('J42GD',1)");
            bll.UpdatePublicGroupId(v1, gd);
            Assert.Equal(gd, bll.GetByID(v1).CompetenceGroupId);
            Db.ExecuteNonQuery("INSERT INTO Visitor_PublicPermDevPermRelation VALUES(@gd,904201)", new { gd });
            Db.ExecuteNonQuery("INSERT INTO VisitorCompetenceList(EmployeeID,CompetenceGroupDID,CardNo) VALUES(@v1,@gd,'J42C')", new { v1, gd });
            var od = VisitorOtherDoorBll.Instance;
            // The door ids are stored as given, and an empty list adds nothing for v2.
            od.Add(v1, new List<int> { 9042001, 9042002 });
            od.Add(v2, new List<int>());
            Assert.Equal(new[] { 9042001, 9042002 }, od.Get(v1).OrderBy(x => x));
            Assert.Empty(od.Get(v2));
            bll.Delete(new List<int> { v1 });
            Assert.Null(bll.GetByID(v1));
            Assert.NotNull(bll.GetByID(v2));
            Assert.Empty(od.Get(v1));
            // Deleting v1 is expected to remove its card rights, its public group and the group's
            // relation rows, while v2 is kept.
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM VisitorCompetenceList WHERE EmployeeID=@v1", new { v1 })
                + Count("SELECT COUNT(*) FROM CompetenceGroupD WHERE CompetenceGroupDID=@gd", new { gd }) + Count("SELECT COUNT(*) FROM Visitor_PublicPermDevPermRelation WHERE CompetenceGroupDId=@gd", new { gd }));

            // purging the temporary groups
            int tg = Id("INSERT INTO CompetenceGroupD(CompetenceGroupDName,Remark) VALUES('J42T','临时权限组')");
            Db.ExecuteNonQuery("INSERT INTO CompetenceGroup(CompetenceGroupName,Remark) VALUES('J42T','临时权限组')");
            Db.ExecuteNonQuery("INSERT INTO CompetenceListD(CompetenceGroupDID,DeviceID) VALUES(@tg,1)", new { tg });
            Db.ExecuteNonQuery("INSERT INTO EmpCompetenceList(CompetenceGroupDID,CardNo) VALUES(@tg,'J42T')", new { tg });
            // With no argument, Delete purges the temporary groups and their device and card rows,
            // and it reports the result as text.
            Assert.Contains("DeleteSuccess", bll.Delete());
            Assert.Equal(0L, Count("SELECT COUNT(*) FROM CompetenceGroupD WHERE Remark='临时权限组'") + Count("SELECT COUNT(*) FROM CompetenceGroup WHERE Remark='临时权限组'")
                + Count("SELECT COUNT(*) FROM CompetenceListD WHERE CompetenceGroupDID=@tg", new { tg }) + Count("SELECT COUNT(*) FROM EmpCompetenceList WHERE CompetenceGroupDID=@tg", new { tg }));
            // With no temporary groups left, the second call is expected to report DeleteFailed.
            Assert.Contains("DeleteFailed", bll.Delete());

            var sign = IDCardSignBll.Instance;
            sign.Add(new IDCardSignModel { IDCard = "J42S1", Name = "甲", SignTime = "2026-06-01 09:00:00" });
            sign.Add(new IDCardSignModel { IDCard = "J42S2", Name = "乙", SignTime = "2026-06-01 09:05:00" });
            Assert.Equal(new[] { "甲", "乙" }, sign.GetWhere(" AND IDCard LIKE 'J42S%'").OrderBy(x => x.IDCard).Select(x => x.Name));
            sign.Delete("J42S1");
            Assert.Equal("J42S2", sign.GetWhere(" AND IDCard LIKE 'J42S%'").Single().IDCard);
        }

        [Fact]
        public void Job43_visitor_public_group_rules_are_queued_to_controllers()
        {
            int dev = Id("INSERT INTO DeviceList(DeviceName,DeviceSerialNumber) VALUES('J43','J43SN')");
            Db.ExecuteNonQuery("INSERT INTO DoorList(DeviceID,DoorNo,DoorName,FaceIP) VALUES(@dev,1,'J43-1','10.0.43.1'),(@dev,2,'J43-2','10.0.43.2')", new { dev });
            Db.ExecuteNonQuery("INSERT INTO QuameNex_FaceDevList(DevIP,DevName,DevType) VALUES('10.0.43.1','J43脸','FaceL')");
            int gd = Id("INSERT INTO CompetenceGroupD(CompetenceGroupDName,IsVisitors) VALUES('J43GD',1)");
            // Two rule rows for the same object id cover doors 1 and 2, with the same methods and
            // confirm flags but different SameGroup values.
            Db.ExecuteNonQuery("INSERT INTO CompetenceListAuthority(ObjectID,DeviceID,ValidDoorNo,VerifyMode,GroupMethod1,GroupMethod2,GroupMethod3,RemoteConfirmSms,RemoteConfirmNetwork,SameGroup,CreateDate) VALUES(904301,@dev,1,3,1,2,3,1,0,1,'2026-01-01'),(904301,@dev,2,3,1,2,3,1,0,0,'2026-01-02')", new { dev });
            Db.ExecuteNonQuery("INSERT INTO Visitor_PublicPermDevPermRelation VALUES(@gd,904301)", new { gd });

            var gb = CompetenceListAuthorityGroupBll.Instance;
            // Device ids are found through the relation row that links gd to the rule object; an
            // empty id gives an empty result rather than an error.
            Assert.Equal(new[] { dev }, gb.GetDeviceIdsByVisitorGroupDId(gd.ToString()));
            Assert.Empty(gb.GetDeviceIdsByVisitorGroupDId(""));
            Assert.Equal("J43脸", gb.GetFaceDevicesByVisitorGroupDId(gd).Rows.Cast<DataRow>().Single()["DevName"]);

            var ab = CompetenceListAuthorityBll.Instance;
            // The two calls are expected to queue, in this order, a SetCompetence, a DelPermission
            // for gd and another SetCompetence, all addressed to this controller.
            ab.SetVisitorDeviceCom(gd);
            ab.UpdateGroupPermToDev_Visitor("904301");
            var tasks = Db.ExecuteDataTable("SELECT TaskCommand,TaskContents,DeviceSerialNumber FROM DeviceTask WHERE DeviceID=@dev ORDER BY TaskID", new { dev }).Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { "SetCompetence", "DelPermission", "SetCompetence" }, tasks.Select(r => r["TaskCommand"].ToString()));
            Assert.All(tasks, r => Assert.Equal("J43SN", r["DeviceSerialNumber"]));
            Assert.Equal("{\"TabCommand\":[{\"DelPermission\":\"" + gd + "\"}]}", tasks[1]["TaskContents"]);
            foreach (var r in new[] { tasks[0], tasks[2] })
            {
                var rows = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.Linq.JObject.Parse(r["TaskContents"].ToString())["TabPermission"];
                Assert.Equal(new[] { "1", "2" }, rows.Select(x => x["ReaderID"].ToString()));
                // Each row carries gd as its PermID, GroupMethod as the three methods joined by
                // hyphens (1-2-3) and RemoteConfirm as the Sms and Network flags joined by a comma
                // (1,0).
                Assert.All(rows, x => Assert.Equal((gd.ToString(), "1-2-3", "1,0"), (x["PermID"].ToString(), x["GroupMethod"].ToString(), x["RemoteConfirm"].ToString())));
                // No property of a rule row may begin with "Device".
                Assert.DoesNotContain(rows.First().Children<Newtonsoft.Json.Linq.JProperty>(), p => p.Name.StartsWith("Device", StringComparison.OrdinalIgnoreCase));
            }
        }

        [Fact]
        public void Job44_visitor_card_sync_queue()
        {
            var bll = VisitorSynchronizeBll.Instance;
            // The existing card right belongs to group 9044, so only the first SaveOrUpdate call
            // below matches it.
            Db.ExecuteNonQuery("INSERT INTO EmpCompetenceList(CompetenceGroupDID,CardNo,ValidPeriodEnd) VALUES(9044,'J44C1','2026-01-01')");
            bll.SaveOrUpdate("J44C1", "9044", "2026-07-01 18:00:00");
            bll.SaveOrUpdate("J44C2", "9045", "2026-07-02 18:00:00");
            // The second call for the same card updates its queue row in place, changing the group
            // and time, so there are two rows and not three.
            bll.SaveOrUpdate("J44C1", "9046", "2026-07-03 18:00:00");
            var q = Db.ExecuteDataTable("SELECT CardID,dgmID,PDTime,SynchronizeType,ISSynchronizeDT FROM VisitorSynchronize WHERE CardID LIKE 'J44%' ORDER BY VisitorID").Rows.Cast<DataRow>()
                .Select(r => (r[0].ToString(), Convert.ToInt32(r[1]), r[2].ToString(), r[3].ToString(), Convert.ToBoolean(r[4]))).ToList();
            Assert.Equal(new[] { ("J44C1", 9046, "2026-07-03 18:00:00", "add", false), ("J44C2", 9045, "2026-07-02 18:00:00", "add", false) }, q);
            // The card right's ValidPeriodEnd comes from the first call, the only one whose group
            // matches the row.
            Assert.Equal("2026-07-01 18:00:00", Db.ExecuteScalar("SELECT ValidPeriodEnd FROM EmpCompetenceList WHERE CardNo='J44C1'"));

            Assert.Throws<ArgumentNullException>(() => bll.SaveOrUpdate("", "9044", "x"));
            // A group id that is not numeric is rejected with the same exception type as an empty
            // card.
            Assert.Throws<ArgumentNullException>(() => bll.SaveOrUpdate("J44C3", "abc", "x"));
            Assert.Throws<ArgumentNullException>(() => bll.Remove(null));

            // Remove returns the group id that was queued for the card and switches the row's type
            // to delete.
            Assert.Equal(9046, bll.Remove("J44C1"));
            Assert.Equal("delete", Db.ExecuteScalar("SELECT SynchronizeType FROM VisitorSynchronize WHERE CardID='J44C1'"));
            // A second Remove of the same card, or a Remove of an unknown card, returns 0.
            Assert.Equal(0, bll.Remove("J44C1"));
            Assert.Equal(0, bll.Remove("J44'none"));
        }
    }
}
