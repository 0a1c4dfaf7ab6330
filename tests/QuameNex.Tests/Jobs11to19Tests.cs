/*
 * Integration tests that run the access-control business layer against a test database. Each test
 * then checks two things: the rows the layer writes, and the DeviceTask queue it fills for
 * controllers. Static helpers insert areas, controllers with numbered doors, employees,
 * public-permission holders and their rights by raw SQL. They also read tasks back in TaskID
 * order, so a test can compare command sequences and decode the JSON table inside each payload.
 * All tests share one database and the static LoginUtil._user. Names and card numbers therefore
 * carry a per-test prefix, and queue checks filter by DeviceID or by a TaskID mark taken with
 * LastTask before the calls under test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Model;
using QuameNex.Bll.Access684;
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model;
using QuameNex.Model.Access684;
using Xunit;

namespace QuameNex.Tests
{
    public class Jobs11to19Tests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestDb.Start runs before each one.
        /// </summary>
        public Jobs11to19Tests() { TestDb.Start(); }

        static JObject J(string s) => JObject.Parse(s);
        /// <summary>
        /// Returns the whole result set; the optional anonymous object supplies the @-parameters by
        /// property name.
        /// </summary>
        static DataTable Q(string sql, object p = null) => DataBaseCom._db.ExecuteDataTable(sql, p);
        /// <summary>
        /// Converts the first column of the first row to int. Paired with "INSERT …; SELECT
        /// CAST(SCOPE_IDENTITY() AS int)" in one batch, it returns the key just inserted.
        /// </summary>
        static int N(string sql, object p = null) => Convert.ToInt32(DataBaseCom._db.ExecuteScalar(sql, p));
        /// <summary>
        /// Keeps row order, so any query passed here needs an order by for position-based
        /// assertions to hold.
        /// </summary>
        static int[] Ints(DataTable t, string c) => t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[c])).ToArray();

        // A controller with doors 1..doors in a new area; returns its DeviceID.
        static int Dev(string name, int doors = 2)
        {
            // The area sits at the top level (parent 0) and is named after the controller, one
            // area per call.
            int area = N("INSERT INTO AreaList (AreaName,AreaParentID) VALUES (@a,0); SELECT CAST(SCOPE_IDENTITY() AS int)", new { a = name + "区" });
            // LockCount is set to the same count as the DoorList rows inserted below, and the
            // serial number is built from the name.
            int id = N("INSERT INTO DeviceList (DeviceName,DeviceSerialNumber,AreaID,LockCount) VALUES (@name,@sn,@area,@doors); SELECT CAST(SCOPE_IDENTITY() AS int)", new { name, sn = "SN" + name, area, doors });
            // DoorNo runs from 1 up to doors; with the default of 2 it makes doors 1 and 2, named
            // name+"门1" and name+"门2". Job16 later finds these names with like 'j10D16门%'.
            for (int d = 1; d <= doors; d++)
                DataBaseCom._db.ExecuteNonQuery("INSERT INTO DoorList (DeviceID,DoorNo,DoorName) VALUES (@id,@d,@n)", new { id, d, n = name + "门" + d });
            return id;
        }
        /// <summary>
        /// The number doubles as EmpNo and EmpName, and the card as CardID and CardNo. Pwd is
        /// empty, which Job15 uses to see the default password applied; DptID is 0 unless a
        /// department is passed.
        /// </summary>
        static int Emp(string no, string card, int dpt = 0) =>
            N("INSERT INTO Employee (EmpNo,EmpName,CardID,CardNo,Pwd,DptID) VALUES (@no,@no,@card,@card,'',@dpt); SELECT CAST(SCOPE_IDENTITY() AS int)", new { no, card, dpt });
        // A device group holding doors 1 and 2 of a new controller.
        static int GroupD(string name, out int dev)
        {
            dev = Dev(name);
            // A lambda cannot capture an out parameter, so the device id is copied into a local
            // before the Select uses it.
            int d = dev;
            // Passes one authority row per door, both on WeekID 1. The return value is the new
            // device-group id; Job13 shows such a call stores one CompetenceListD row for the
            // device.
            return CompetenceGroupDBll.Instance.Add(new[] { 1, 2 }.Select(n => new CompetenceListAuthorityModel { DeviceID = d, ValidDoorNo = n, WeekID = 1 }).ToList(), name);
        }
        // A public-permission holder (card) with a right on a public group.
        static int Holder(int emp, string card) =>
            N("INSERT INTO CompetenceListAuthorityEmployee (EmployeeId,CardNo,UserState,ValidPeriodEnd) VALUES (@emp,@card,0,'2030-01-01'); SELECT CAST(SCOPE_IDENTITY() AS int)", new { emp, card });
        /// <summary>
        /// Links a holder to a public group under the given PermID; the row key is a fresh GUID
        /// string.
        /// </summary>
        static void Right(int holder, int group, int perm) =>
            DataBaseCom._db.ExecuteNonQuery("INSERT INTO CompetenceListAuthorityRight (Id,EmployeeRightId,PermID,CompetenceListAuthorityGroupId) VALUES (@id,@holder,@perm,@group)", new { id = Guid.NewGuid().ToString(), holder, perm, group });
        static string[] Cmds(DataTable t) => t.Rows.Cast<DataRow>().Select(r => (string)r["TaskCommand"]).ToArray();
        /// <summary>
        /// Parses the TaskContents JSON of row i and takes the array stored under the given table
        /// key, such as "TabPermission" or "TabUserPermInfo".
        /// </summary>
        static JArray Payload(DataTable t, int i, string table) => (JArray)J((string)t.Rows[i]["TaskContents"])[table];
        /// <summary>
        /// With after left at 0 every task for the device comes back; with a mark from LastTask
        /// only tasks queued after it.
        /// </summary>
        static DataTable Tasks(int dev, int after = 0) => Q("select * from DeviceTask where DeviceID=@dev and TaskID>@after order by TaskID", new { dev, after });
        /// <summary>
        /// ISNULL makes an empty queue yield 0, so a mark can be taken before any task exists.
        /// </summary>
        static int LastTask() => N("select ISNULL(MAX(TaskID),0) from DeviceTask");

        [Fact]
        public void Job11_week_and_holiday_programs()
        {
            // Each Bll call returns a JSON string with Success, Message and, on add, the new id in
            // Data.
            var w = J(WeekBll.Instance.AddWeek(new WeekModel { WeekName = "j10周A", IsDefault = true }));
            Assert.True((bool)w["Success"], (string)w["Message"]);
            int weekId = (int)w["Data"];
            // A second week with the same name is refused.
            Assert.False((bool)J(WeekBll.Instance.AddWeek(new WeekModel { WeekName = "j10周A" }))["Success"]);
            // The comma list yields one WeekList row per item, which is why the count below is 2.
            var wl = J(WeekListBll.Instance.AddWeekList(new WeekListModel { WeekID = weekId, StartTime = "08:00", EndTime = "12:00" }, "1,2"));
            Assert.True((bool)wl["Success"], (string)wl["Message"]);
            // 11:00–13:00 overlaps the 08:00–12:00 window already on item 1, so the call fails
            // with a message containing "交叉" and adds no row.
            var clash = J(WeekListBll.Instance.AddWeekList(new WeekListModel { WeekID = weekId, StartTime = "11:00", EndTime = "13:00" }, "1"));
            Assert.False((bool)clash["Success"]);
            Assert.Contains("交叉", (string)clash["Message"]);
            Assert.Equal(2, Q("select * from WeekList where WeekID=@weekId", new { weekId }).Rows.Count);
            Assert.Contains("j10周A", WeekBll.Instance.WeekJson());
            // Deleting the week also removes its WeekList rows, as the zero count after it shows.
            Assert.True((bool)J(WeekBll.Instance.DeleteWeek(weekId))["Success"]);
            Assert.Equal(0, Q("select * from WeekList where WeekID=@weekId", new { weekId }).Rows.Count);

            var h = J(HolidayBll.Instance.AddHoliday(new HolidayModel { HolidayName = "j10假A" }));
            Assert.True((bool)h["Success"], (string)h["Message"]);
            int hid = (int)h["Data"];
            // Two comma-separated dates give two HolidayList rows sharing one time window.
            var hl = J(HolidayListBll.Instance.AddHolidayList(new HolidayListModel { HolidayID = hid, HolidayDate = "2026-10-01,2026-10-02", StartTime = "00:00", EndTime = "23:59" }));
            Assert.True((bool)hl["Success"], (string)hl["Message"]);
            Assert.Equal(2, Q("select * from HolidayList where HolidayID=@hid", new { hid }).Rows.Count);
            Assert.Contains("j10假A", HolidayBll.Instance.HolidayJson());
            Assert.True((bool)J(HolidayBll.Instance.DeleteHoliday(hid))["Success"]);
            Assert.Equal(0, Q("select * from HolidayList where HolidayID=@hid", new { hid }).Rows.Count);
        }

        [Fact]
        public void Job12_door_rule_groups_and_rules()
        {
            var g = J(CompetenceGroupBll.Instance.AddGroup(new CompetenceGroupModel { CompetenceGroupName = "j10组A" }));
            Assert.True((bool)g["Success"], (string)g["Message"]);
            int gid = (int)g["Data"];
            // A duplicate group name returns this exact message.
            Assert.Equal("权限组名称已存在！", (string)J(CompetenceGroupBll.Instance.AddGroup(new CompetenceGroupModel { CompetenceGroupName = "j10组A" }))["Message"]);
            // The door list "1,2" makes one rule row per door in the group.
            var l = J(CompetenceListBll.Instance.AddCompetenceList(new CompetenceListModel { CompetenceGroupID = gid, WeekID = 1, VerifyMode = 1 }, "1,2"));
            Assert.Equal("AddSuccess", (string)l["Message"]);
            // a door already in the group refuses the whole list: door 3 is not added either
            Assert.Contains("[门2]", (string)J(CompetenceListBll.Instance.AddCompetenceList(new CompetenceListModel { CompetenceGroupID = gid }, "3,2"))["Message"]);
            // Ordering by ValidDoorNo proves only doors 1 and 2 exist after the refused "3,2"
            // call.
            var rows = Q("select CompetenceListID,ValidDoorNo,WeekID from CompetenceList where CompetenceGroupID=@gid order by ValidDoorNo", new { gid });
            Assert.Equal(new[] { 1, 2 }, rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ValidDoorNo"])));
            int lid = Convert.ToInt32(rows.Rows[0]["CompetenceListID"]);
            // Moving the door-1 rule onto door 2 fails because door 2 already has a rule in this
            // group; door 3 is free, so the next update succeeds.
            Assert.False((bool)J(CompetenceListBll.Instance.UpdateCompetenceList(new CompetenceListModel { CompetenceListID = lid, CompetenceGroupID = gid, ValidDoorNo = 2 }))["Success"]);
            Assert.True((bool)J(CompetenceListBll.Instance.UpdateCompetenceList(new CompetenceListModel { CompetenceListID = lid, CompetenceGroupID = gid, ValidDoorNo = 3, WeekID = 1 }))["Success"]);
            Assert.True((bool)J(CompetenceListBll.Instance.GetCompetenceEntity(gid, 3))["Success"]);

            int gid2 = (int)J(CompetenceGroupBll.Instance.AddGroup(new CompetenceGroupModel { CompetenceGroupName = "j10组B" }))["Data"];
            // Copying into an empty group succeeds. The repeat fails because the target now has
            // rules, and the count shows the two copied rows.
            Assert.True((bool)J(CompetenceListBll.Instance.CopyCompetenceList(gid, gid2))["Success"]);
            Assert.Equal("目标权限组已存在权限列表，不允许复制。", (string)J(CompetenceListBll.Instance.CopyCompetenceList(gid, gid2))["Message"]);
            Assert.Equal(2, Q("select * from CompetenceList where CompetenceGroupID=@gid2", new { gid2 }).Rows.Count);
            Assert.Contains("j10组B", CompetenceGroupBll.Instance.CompetenceGroupJson());
            // The history query returns a JSON string of "DeviceID-DoorNo" values. For this row,
            // DeviceID 77 and door 7 give "77-7" for category 1 and object 912001.
            CompetenceListBll.Instance.Add(new CompetenceListModel { CompetenceGroupID = gid2, Category = 1, ObjectID = 912001, DeviceID = 77, ValidDoorNo = 7 });
            Assert.Equal("[{\"value\":\"77-7\"}]", (string)J(CompetenceListBll.Instance.GetCompetenceListHistory(1, "912001"))["Data"]);
            Assert.False((bool)J(CompetenceListBll.Instance.GetCompetenceEntity(gid2, 7))["Success"]);

            // DeleteGroup also removes the group's rule rows.
            Assert.True((bool)J(CompetenceListBll.Instance.DeleteCompetenceList(lid))["Success"]);
            Assert.True((bool)J(CompetenceGroupBll.Instance.DeleteGroup(gid2))["Success"]);
            Assert.Equal(0, Q("select * from CompetenceList where CompetenceGroupID=@gid2", new { gid2 }).Rows.Count);
        }

        [Fact]
        public void Job13_device_permission_groups()
        {
            var bll = CompetenceGroupDBll.Instance;
            int dev = Dev("j10D13");
            // A visitor group reserves VisitorsPermID 150. A second group asking for 150 is
            // refused, and 150 drops out of the list of free visitor ids.
            var a = J(bll.AddGroup(new CompetenceGroupDModel { CompetenceGroupDName = "j10访客组", IsVisitors = 1, VisitorsPermID = 150 }));
            Assert.True((bool)a["Success"], (string)a["Message"]);
            Assert.Equal("权限组名称已存在", (string)J(bll.AddGroup(new CompetenceGroupDModel { CompetenceGroupDName = "j10访客组" }))["Message"]);
            Assert.Equal("访客权限ID已存在", (string)J(bll.AddGroup(new CompetenceGroupDModel { CompetenceGroupDName = "j10访客组2", IsVisitors = 1, VisitorsPermID = 150 }))["Message"]);
            Assert.DoesNotContain(bll.GetPartVisitorsPermIDs(), m => m.Code == "150");
            int vid = (int)a["Data"];
            Assert.True((bool)J(bll.UpdateGroup(new CompetenceGroupDModel { CompetenceGroupDID = vid, CompetenceGroupDName = "j10访客组改", IsVisitors = 1, VisitorsPermID = 150 }))["Success"]);
            // The update writes one Sys_Logs row with OperationType 2 keyed by the group id;
            // delete writes OperationType 3 further down.
            Assert.Equal(1, N("select count(*) from Sys_Logs where TableName='CompetenceGroupD' and PrimaryKey=@k and OperationType=2", new { k = vid.ToString() }));
            // Surrounding spaces do not create a second key: the padded and plain names return the
            // same id.
            int hid = bll.SaveOrFindKey(" j10隐藏组 ");
            Assert.Equal(hid, bll.SaveOrFindKey("j10隐藏组"));

            // Two doors of one controller go into the group as a single CompetenceListD row.
            var comps = new[] { 1, 2 }.Select(d => new CompetenceListAuthorityModel { DeviceID = dev, ValidDoorNo = d, WeekID = 1, PermChild1 = "P" + d }).ToList();
            int gd = bll.Add(comps, "j10公共转组");
            Assert.True(gd > 0);
            Assert.Equal(1, N("select count(*) from CompetenceListD where CompetenceGroupDID=@gd", new { gd }));
            // Pushing the group queues DelPermission with the group id, then SetCompetence with
            // one TabPermission entry per door. ReaderID is the door number and PermID is the
            // group id.
            bll.UpdateGroupPermToDev(gd.ToString());
            var t = Tasks(dev);
            Assert.Equal(new[] { "DelPermission", "SetCompetence" }, t.Rows.Cast<DataRow>().Select(r => (string)r["TaskCommand"]));
            Assert.Equal("{\"TabCommand\":[{\"DelPermission\":\"" + gd + "\"}]}", t.Rows[0]["TaskContents"]);
            var perm = (JArray)J((string)t.Rows[1]["TaskContents"])["TabPermission"];
            Assert.Equal(new[] { 1, 2 }, perm.Select(r => (int)r["ReaderID"]));
            Assert.Equal(gd, (int)perm[0]["PermID"]);

            // Deleting the group queues a third task for the device, removes its CompetenceListD
            // rows and logs the delete; a second delete reports failure.
            Assert.True((bool)J(bll.DeleteGroup(gd))["Success"]);
            Assert.Equal(3, Tasks(dev).Rows.Count);
            Assert.Equal(0, N("select count(*) from CompetenceListD where CompetenceGroupDID=@gd", new { gd }));
            Assert.Equal(1, N("select count(*) from Sys_Logs where TableName='CompetenceGroupD' and PrimaryKey=@k and OperationType=3", new { k = gd.ToString() }));
            Assert.False((bool)J(bll.DeleteGroup(gd))["Success"]);
        }

        [Fact]
        public void Job14_group_device_membership_and_batch_builder()
        {
            int d1 = Dev("j10D14a"), d2 = Dev("j10D14b");
            int gd = (int)J(CompetenceGroupDBll.Instance.AddGroup(new CompetenceGroupDModel { CompetenceGroupDName = "j10批量组" }))["Data"];
            var bll = CompetenceListDBll.Instance;
            string doors = d1 + "," + d2 + "<>" + d1 + "-1," + d1 + "-2," + d2 + "-2", name = "j10批量|" + gd;
            // Before the batch no history exists; afterwards Data mentions the existing pair d1-2.
            Assert.False((bool)J(bll.IsExistsHistoryData(doors, name))["Success"]);
            var r = J(bll.AddBatchCompenteneD(new CompetenceListModel { WeekID = 1, VerifyMode = 2 }, doors, name));
            Assert.True((bool)r["Success"], (string)r["Message"]);
            var listD = bll.GetListByGroupDID(gd).OrderBy(x => x.DeviceID).ToList();
            Assert.Equal(new[] { d1, d2 }, listD.Select(x => x.DeviceID));
            var rules = Q("select L.ValidDoorNo,L.DeviceID from CompetenceList L join CompetenceGroup G on G.CompetenceGroupID=L.CompetenceGroupID where G.CompetenceGroupName like 'j10批量-%' order by L.DeviceID,L.ValidDoorNo");
            // Rules come back ordered by device then door, giving doors 1, 2 on d1 and 2 on d2.
            Assert.Equal(new[] { 1, 2, 2 }, Ints(rules, "ValidDoorNo"));
            Assert.Equal(new[] { d1, d1, d2 }, Ints(rules, "DeviceID"));
            Assert.Contains(d1 + "-2", (string)J(bll.IsExistsHistoryData(doors, name))["Data"]);
            Assert.False((bool)J(bll.IsExistsHistoryData(doors, name, 1))["Success"]);
            // A door argument of just "<>" (no devices, no doors) is refused.
            Assert.False((bool)J(bll.AddBatchCompenteneD(new CompetenceListModel(), "<>", name))["Success"]);
            // The non-numeric "x" entry doesn't stop the lookup; the group's two rows come back.
            Assert.Equal(2, bll.GetList(gd + ",x").Count);

            // An admin login is put in the shared static user before the tree query.
            LoginUtil._user = new User { IsAdmin = true };
            // The tree text holds the "d2-2" node followed by that door's name.
            Assert.Matches(d2 + "-2.*j10D14b门2", bll.GetDeviceWithDoorTree("j10D14b"));

            int gid = N("select CompetenceGroupID from CompetenceGroup where CompetenceGroupName='j10批量-j10D14a'");
            // Adding d1 again with its rule group succeeds, yet the group still holds two rows.
            var add = J(bll.AddCompetenceListD(new CompetenceListDModel { CompetenceGroupDID = gd }, d1.ToString(), gid.ToString()));
            Assert.True((bool)add["Success"]);
            Assert.Equal(2, bll.GetListByGroupDID(gd).Count());
            // Deleting the d1 row together with its rule group removes that group and all its
            // rules; repeating the delete fails.
            var del = J(bll.DeleteCompetenceDList(listD[0].CompetenceListDID.ToString(), d1.ToString(), gid.ToString()));
            Assert.True((bool)del["Success"]);
            Assert.Equal(0, N("select count(*) from CompetenceGroup where CompetenceGroupID=@gid", new { gid }));
            Assert.Equal(0, N("select count(*) from CompetenceList where CompetenceGroupID=@gid", new { gid }));
            Assert.False((bool)J(bll.DeleteCompetenceDList(listD[0].CompetenceListDID.ToString(), d1.ToString(), gid.ToString()))["Success"]);
        }

        [Fact]
        public void Job15_employee_permissions_and_download()
        {
            var bll = EmpCompetenceListBll.Instance;
            int gd = GroupD("j10D15", out int dev);
            int e1 = Emp("j10E151", "15100001"), e2 = Emp("j10E152", "15100002");
            // Only the first employee gets a password of its own.
            DataBaseCom._db.ExecuteNonQuery("UPDATE Employee SET Pwd='9876' WHERE EmpID=@e1", new { e1 });
            // Employee ids and card numbers are matched by position, so e1 gets card 15100001 and
            // e2 gets 15100002.
            var r = J(bll.AddCompetenceList(new EmpCompetenceListModel { CompetenceGroupDID = gd, ValidPeriodEnd = "2030-01-01" }, e1 + "," + e2, "15100001,15100002", 1, ""));
            Assert.Equal("AddSuccessfully", (string)r["Message"]);
            var rights = bll.GetList(e1).Concat(bll.GetList(e2)).ToList();
            Assert.Equal(new[] { "15100001", "15100002" }, rights.Select(x => x.CardNo));
            // the second employee has no password of its own and gets the default, not the first one's
            Assert.Equal(new[] { "9876", ConfigHelper.EmployeePwd }, rights.Select(x => x.PassWord));
            // Granting queues SetEmpCompetence with one TabUserPermInfo entry per employee,
            // carrying the device-group id as PermID, then SetCompetence.
            var t = Tasks(dev);
            Assert.Equal(new[] { "SetEmpCompetence", "SetCompetence" }, t.Rows.Cast<DataRow>().Select(x => (string)x["TaskCommand"]));
            var users = (JArray)J((string)t.Rows[0]["TaskContents"])["TabUserPermInfo"];
            Assert.Equal(2, users.Count);
            Assert.Equal(gd, (int)users[0]["PermID"]);
            // Granting the same group again to e1 is reported as an edit, and with these arguments
            // nothing new is queued.
            Assert.Equal("EditSuccessfully", (string)J(bll.AddCompetenceList(new EmpCompetenceListModel { CompetenceGroupDID = gd }, e1.ToString(), "15100001", 0, ""))["Message"]);
            Assert.Equal(2, Tasks(dev).Rows.Count);

            rights[0].UserState = 2;
            Assert.True((bool)J(bll.UpdateCompetenceList(rights[0], 0))["Success"]);
            int e3 = Emp("j10E153", "15100003");
            // Copying from an existing right gives e3 the same device group; a missing source id
            // of -1 fails.
            Assert.True((bool)J(bll.CopyEmpCompetence(e3.ToString(), "15100003", 0, rights[1].EmpCompetenceID))["Success"]);
            Assert.Equal(gd, bll.GetList(e3).Single().CompetenceGroupDID);
            Assert.False((bool)J(bll.CopyEmpCompetence(e3.ToString(), "15100003", 0, -1))["Success"]);

            // Re-downloading both rights queues one task carrying both users.
            bll.DownloadEmpComps(rights.Select(x => x.EmpCompetenceID).ToList());
            t = Tasks(dev);
            Assert.Equal(3, t.Rows.Count);
            Assert.Equal(2, ((JArray)J((string)t.Rows[2]["TaskContents"])["TabUserPermInfo"]).Count);

            // Deleting the rights queues a task whose users all have UserState 1, and the
            // employees lose their rows.
            var del = J(bll.DeleteEmpCompetenceList(rights[0].EmpCompetenceID + "," + rights[1].EmpCompetenceID));
            Assert.True((bool)del["Success"], (string)del["Message"]);
            t = Tasks(dev);
            var gone = (JArray)J((string)t.Rows[3]["TaskContents"])["TabUserPermInfo"];
            Assert.All(gone, u => Assert.Equal(1, (int)u["UserState"]));
            Assert.Empty(bll.GetList(e1));

            int dpt = N("INSERT INTO Department (DptNo,DptName) VALUES ('j10P15','j10部门15'); SELECT CAST(SCOPE_IDENTITY() AS int)");
            int e4 = Emp("j10E154", "15100004", dpt);
            Emp("j10E155", "15100005", dpt);
            // Both department members have sent cards, but 15100005 is marked lost.
            DataBaseCom._db.ExecuteNonQuery("INSERT INTO Cardlist (CardID,CardNo,IsSend,IsLoss) VALUES ('15100004','15100004',1,0),('15100005','15100005',1,1)");
            Assert.True((bool)J(bll.DeptSetCompetence(new EmpCompetenceListModel(), dpt, gd))["Success"]);
            // Only the card with IsLoss 0 (15100004) ends up with a right.
            Assert.Equal("15100004", Q("select E.CardNo from EmpCompetenceList E join Employee P on P.EmpID=E.EmployeeID where P.DptID=@dpt", new { dpt }).Rows.Cast<DataRow>().Single()[0]);
            // Changing the employee's password is carried into its existing permission row.
            QuameNex.Bll.EmployeeBll.Instance.SyncEmpPressionPassword("4321", e4.ToString());
            Assert.Equal("4321", bll.GetList(e4).Single().PassWord);
            // Department 0 is refused; an unknown department id returns "10010" in Data.
            Assert.False((bool)J(bll.DeptSetCompetence(new EmpCompetenceListModel(), 0, gd))["Success"]);
            Assert.Equal("10010", (string)J(bll.DeptSetCompetence(new EmpCompetenceListModel(), 99999, gd))["Data"]);
        }

        [Fact]
        public void Job16_public_groups_rules_and_holders()
        {
            var g = CompetenceListAuthorityGroupBll.Instance;
            var a = CompetenceListAuthorityBll.Instance;
            // KeyId 7 shows up as CreateBy on rules and single-door groups created below.
            LoginUtil._user = new User { KeyId = 7, IsAdmin = true };
            int dev = Dev("j10D16");
            int gid = g.AddGroup(new CompetenceListAuthorityGroupModel { Name = "j10公共A" }, out string msg);
            Assert.True(gid > 0, msg);
            // A duplicate name returns 0 and sets the message through the out parameter.
            // UpdateGroup instead returns the message string when renaming onto a taken name.
            Assert.Equal(0, g.AddGroup(new CompetenceListAuthorityGroupModel { Name = "j10公共A" }, out msg));
            Assert.Equal("权限组名称已存在！", msg);
            int gid2 = g.AddGroup(new CompetenceListAuthorityGroupModel { Name = "j10公共B" }, out msg);
            Assert.Equal("权限组名称已存在！", g.UpdateGroup(new CompetenceListAuthorityGroupModel { Id = gid2, Name = "j10公共A" }));
            Assert.Contains(g.GetChildren(), x => x.Id == gid);

            // An empty door list adds nothing and returns false.
            Assert.False(a.AddBatchCompenteneD(new CompetenceListAuthorityModel { ObjectID = gid }, ""));
            var rule = new CompetenceListAuthorityModel { ObjectID = gid, WeekID = 1, VerifyMode = 1 };
            // The result holds exactly one rule per door. Neither the bare device entry nor the
            // repeated door 2 in the next call adds another row.
            Assert.True(a.AddBatchCompenteneD(rule, dev + "-1," + dev + "-2," + dev));
            Assert.True(a.AddBatchCompenteneD(rule, dev + "-2"));
            var rules = a.GetWhere(" and ObjectID=" + gid).OrderBy(x => x.ValidDoorNo).ToList();
            Assert.Equal(new[] { 1, 2 }, rules.Select(x => x.ValidDoorNo));
            Assert.All(rules, x => Assert.Equal(7, x.CreateBy));
            // The "x" entry is skipped and the group maps to its single device.
            Assert.Equal(new[] { dev }, g.GetDeviceIdsByGroupId(gid + ",x"));

            int e = Emp("j10E16", "16100001"), h = Holder(e, "16100001");
            Right(h, gid, 1601);
            Assert.Equal(h, CompetenceListAuthorityEmployeeBll.Instance.GetByGroupId(gid).Single().Id);
            Assert.Equal(h, CompetenceListAuthorityEmployeeBll.Instance.Get("16100001").Single().Id);

            // Rule id 0 fails. The real update changes WeekID to 2 and queues the first task for
            // this device.
            Assert.False(a.UpdateBatchCompenteneD(rule, 0));
            Assert.True(a.UpdateBatchCompenteneD(new CompetenceListAuthorityModel { ObjectID = gid, WeekID = 2, VerifyMode = 3 }, rules[0].Id));
            Assert.Equal(2, a.GetWhere(" and Id=" + rules[0].Id).Single().WeekID);
            var t = Tasks(dev);
            Assert.Equal(new[] { "SetCompetence" }, Cmds(t));
            // Adding rules earlier queued nothing; the update sends the holder's right PermID
            // 1601, not the group id. Readers 1 and 2 appear, and door 1 carries the new WeekID.
            var perm = Payload(t, 0, "TabPermission");
            Assert.Equal(new[] { 1, 2 }, perm.Select(x => (int)x["ReaderID"]));
            Assert.Equal(1601, (int)perm[0]["PermID"]);
            Assert.Equal(2, (int)perm[0]["WeekID"]);

            int door1 = N("select DoorID from DoorList where DeviceID=@dev and DoorNo=1", new { dev });
            // Door ids are identity values inserted in a row, so door1+1 is door 2 here. "x" is
            // ignored, and passing door 1 again adds no second single-door group.
            g.AddSingleDoorGroup(door1 + ",x," + (door1 + 1), 7);
            g.AddSingleDoorGroup(door1.ToString(), 7);
            var singles = Q("select G.Id,C.ValidDoorNo,C.CreateBy from CompetenceListAuthorityGroup G join CompetenceListAuthority C on C.ObjectID=G.Id where G.IsSingleDoor=1 and G.Name like 'j10D16门%' order by C.ValidDoorNo");
            Assert.Equal(new[] { 1, 2 }, Ints(singles, "ValidDoorNo"));
            Assert.Equal(new[] { 7, 7 }, Ints(singles, "CreateBy"));
            // Single-door groups are flagged IsSingleDoor and left out of GetChildren.
            Assert.DoesNotContain(g.GetChildren(), x => x.Id == Convert.ToInt32(singles.Rows[0]["Id"]));

            // For holder h, the message names both groups sharing door j10D16门1; an empty holder
            // list yields an empty string.
            Assert.Equal("权限组 [ j10公共A , j10D16门1 ] 有重复的门点 [ j10D16门1 ]", g.GetRepeatedRight("j10D16门1", h.ToString()));
            Assert.Equal("", g.GetRepeatedRight("j10D16门1", ""));
            // Once h also holds a right on the single-door group, the cleanup removes exactly one
            // right.
            Right(h, Convert.ToInt32(singles.Rows[0]["Id"]), 1602);
            Assert.Equal(1, g.DeleteRepeatedSingleDoorRight("j10公共A", h));

            // Deleting the door-1 rule queues DelPermission for 1601, then SetCompetence resending
            // only door 2.
            Assert.True(a.Delete(rules[0].Id.ToString(), gid.ToString()));
            t = Tasks(dev);
            Assert.Equal(new[] { "SetCompetence", "DelPermission", "SetCompetence" }, Cmds(t));
            Assert.Equal("{\"TabCommand\":[{\"DelPermission\":\"1601\"}]}", t.Rows[1]["TaskContents"]);
            Assert.Equal(new[] { 2 }, Payload(t, 2, "TabPermission").Select(x => (int)x["ReaderID"]));

            // Deleting the group removes its rules and the holder's entry, so a lookup by card
            // finds nothing.
            g.DeleteGroup(gid);
            Assert.Empty(a.GetWhere(" and ObjectID=" + gid));
            Assert.Empty(CompetenceListAuthorityEmployeeBll.Instance.Get("16100001"));
        }

        [Fact]
        public void Job17_public_permissions_queued_to_controllers()
        {
            var a = CompetenceListAuthorityBll.Instance;
            var g = CompetenceListAuthorityGroupBll.Instance;
            LoginUtil._user = new User { KeyId = 1, IsAdmin = true };
            int d1 = Dev("j10D17a"), d2 = Dev("j10D17b");
            int gid = g.AddGroup(new CompetenceListAuthorityGroupModel { Name = "j10公共17" }, out _);
            // The group covers doors 1 and 2 of d1 and door 1 of d2, and both holders share PermID
            // 1701.
            a.AddBatchCompenteneD(new CompetenceListAuthorityModel { ObjectID = gid, WeekID = 1 }, d1 + "-1," + d1 + "-2," + d2 + "-1");
            int h1 = Holder(Emp("j10E171", "17100001"), "17100001"), h2 = Holder(Emp("j10E172", "17100002"), "17100002");
            Right(h1, gid, 1701); Right(h2, gid, 1701);
            var devs = new List<int> { d1, d2 };

            int mark = LastTask();
            // One SetEmpCompetence per device lists both holders. CardID is the generated form of
            // the card number, and no CardID1 key is written.
            a.SetEmpCom(devs, new List<int> { h1, h2 });
            var t = Tasks(d1, mark);
            Assert.Equal(new[] { "SetEmpCompetence" }, Cmds(t));
            var users = Payload(t, 0, "TabUserPermInfo");
            Assert.Equal(2, users.Count);
            Assert.Null(users[0]["CardID1"]);
            Assert.Equal(FunTools.GenerateCardID("17100001"), (string)users[0]["CardID"]);
            // The group-id overload for h2 alone adds a second task on d2 with a single user.
            a.SetEmpCom(gid.ToString(), new List<int> { h2 });
            Assert.Single(Payload(Tasks(d2, mark), 1, "TabUserPermInfo"));

            mark = LastTask();
            a.SetDeviceCom(devs, new[] { h1 }, null);
            Assert.Equal(new[] { 1, 2 }, Payload(Tasks(d1, mark), 0, "TabPermission").Select(x => (int)x["ReaderID"]));
            // On d2 the queue now reads SetCompetence, then DelUserInfo with both generated card
            // ids comma-joined, then DelPermission for 1701.
            a.DeleteEmpCom(devs, h1 + "," + h2);
            a.DeleteDeviceCom(devs, new[] { "1701" });
            t = Tasks(d2, mark);
            Assert.Equal(new[] { "SetCompetence", "DelUserInfo", "DelPermission" }, Cmds(t));
            Assert.Equal("{\"TabCommand\":[{\"DelUserInfo\":\"" + FunTools.GenerateCardID("17100001") + "," + FunTools.GenerateCardID("17100002") + "\"}]}", t.Rows[1]["TaskContents"]);
            Assert.Equal("{\"TabCommand\":[{\"DelPermission\":\"1701\"}]}", t.Rows[2]["TaskContents"]);

            mark = LastTask();
            // Mode 0 queues SetCompetence then SetEmpCompetence. Mode 1 follows these with
            // DelPermission and DelUserInfo, as the d2 list since the same mark shows.
            g.DownloadPermissonCommon(h1.ToString(), 0);
            Assert.Equal(new[] { "SetCompetence", "SetEmpCompetence" }, Cmds(Tasks(d1, mark)));
            g.DownloadPermissonCommon(h1.ToString(), 1);
            Assert.Equal(new[] { "SetCompetence", "SetEmpCompetence", "DelPermission", "DelUserInfo" }, Cmds(Tasks(d2, mark)));
            mark = LastTask();
            // An unknown holder id queues nothing, so the highest TaskID is unchanged.
            g.DownloadPermissonCommon("999999", 0);
            Assert.Equal(mark, LastTask());

            a.UpdateGroupPermToDev(gid.ToString());
            Assert.Equal(new[] { "DelPermission", "SetCompetence" }, Cmds(Tasks(d1, mark)));
            var comps = a.GetWhere(" and ObjectID=" + gid + " and DeviceID=" + d1).ToList();
            mark = LastTask();
            // The given PermID 1799 replaces the rights' own. The delete form queues DelTabData
            // listing each PermID/ReaderID pair as strings.
            g.SendAddDoorPerm(comps, 1799);
            g.SendDeleteDoorPerm(comps, 1799);
            t = Tasks(d1, mark);
            Assert.Equal(1799, (int)Payload(t, 0, "TabPermission")[0]["PermID"]);
            Assert.Equal("{\"DelTabData\":[{\"TabPermission\":[{\"PermID\":\"1799\",\"ReaderID\":\"1\"},{\"PermID\":\"1799\",\"ReaderID\":\"2\"}]}]}", t.Rows[1]["TaskContents"]);
            // h1's valid doors are the group's three doors across both devices; deleting them
            // leaves DelPermission last on d2.
            var valid = g.GetEmpCompValidDoors(h1.ToString());
            Assert.Equal(3, valid.Count);
            g.SendDeleteDoorPerm(valid);
            Assert.Equal("DelPermission", Cmds(Tasks(d2, mark)).Last());

            mark = LastTask();
            // An empty holder string sends every holder of the device, here two users. Passing
            // h2's model sends door rules under its PermID 1701.
            DeviceTaskBll.Instance.SetEmpCom(new[] { d2 }, "");
            DeviceTaskBll.Instance.SetDeviceCom(new[] { d2 }, new List<CompetenceListAuthorityEmployeeModel> { new CompetenceListAuthorityEmployeeModel { Id = h2 } });
            t = Tasks(d2, mark);
            Assert.Equal(new[] { "SetEmpCompetence", "SetCompetence" }, Cmds(t));
            Assert.Equal(2, Payload(t, 0, "TabUserPermInfo").Count);
            Assert.Equal(1701, (int)Payload(t, 1, "TabPermission")[0]["PermID"]);
        }

        [Fact]
        public void Job18_leave_and_overtime_windows()
        {
            LoginUtil._user = new User { KeyId = 1, IsAdmin = true };
            int dev = Dev("j10D18");
            int gid = CompetenceListAuthorityGroupBll.Instance.AddGroup(new CompetenceListAuthorityGroupModel { Name = "j10请假门" }, out _);
            CompetenceListAuthorityBll.Instance.AddBatchCompenteneD(new CompetenceListAuthorityModel { ObjectID = gid, WeekID = 1 }, dev + "-1," + dev + "-2");
            Emp("j10E18", "18100001");
            // The leave feature reads its door group from Options; the finally block sets it back
            // to '0' so the group stays switched off for everything after.
            DataBaseCom._db.ExecuteNonQuery("UPDATE Options SET f_Value=@gid WHERE f_option='defaultAsForLeaveGroupId'", new { gid = gid.ToString() });
            try
            {
                var leave = CompetenceListAuthorityEmployeeBll.Instance;
                // Leave for an EmpNo queues SetCompetence for the group's doors, under the key
                // SaveOrFindKey gives for "AskForLeavePerm". It then queues SetEmpCompetence,
                // whose validity is exactly the leave window.
                leave.AskForLeave("j10E18", "2026-12-01 08:00:00", "2026-12-01 18:00:00");
                int perm = CompetenceGroupDBll.Instance.SaveOrFindKey("AskForLeavePerm");
                var t = Tasks(dev);
                Assert.Equal(new[] { "SetCompetence", "SetEmpCompetence" }, Cmds(t));
                Assert.Equal(new[] { 1, 2 }, Payload(t, 0, "TabPermission").Select(x => (int)x["ReaderID"]));
                Assert.Equal(perm, (int)Payload(t, 0, "TabPermission")[0]["PermID"]);
                var user = Payload(t, 1, "TabUserPermInfo").Single();
                Assert.Equal("2026-12-01 08:00:00", (string)user["ValidPeriodStart"]);
                Assert.Equal("2026-12-01 18:00:00", (string)user["ValidPeriodEnd"]);
                Assert.Equal(FunTools.GenerateCardID("18100001"), (string)user["CardID"]);

                // An unknown EmpNo still queues door rules but no user task, and both requests are
                // stored in AskForLeave.
                leave.AskForLeave("j10无此人", "2026-12-02 08:00:00", "2026-12-02 18:00:00");
                Assert.Equal(new[] { "SetCompetence", "SetEmpCompetence", "SetCompetence" }, Cmds(Tasks(dev)));
                Assert.Equal(2, N("select count(*) from AskForLeave where EmpNo in ('j10E18','j10无此人')"));
            }
            finally { DataBaseCom._db.ExecuteNonQuery("UPDATE Options SET f_Value='0' WHERE f_option='defaultAsForLeaveGroupId'"); }
            int mark = LastTask();
            // With the option back at '0', leave queues no task at all.
            CompetenceListAuthorityEmployeeBll.Instance.AskForLeave("j10E18", "2026-12-03 08:00:00", "2026-12-03 18:00:00");
            Assert.Equal(mark, LastTask());

            int gd = GroupD("j10D18b", out int dev2);
            int e1 = Emp("j10E181", "18100011"), e2 = Emp("j10E182", "18100012");
            EmpCompetenceListBll.Instance.AddCompetenceList(new EmpCompetenceListModel { CompetenceGroupDID = gd }, e1 + "," + e2, "18100011,18100012", 0, "");
            var oh = new ExtraHour { Date = new DateTime(2026, 12, 5), StartTime = "18:00", EndTime = "21:00" };
            // Insert returns a positive value for a stored overtime window.
            Assert.True(ExtraHourBll.Instance.Insert(oh) > 0);
            // One SetExtraPeriod task reaches the device behind the employees' group, with one row
            // per dictionary entry in order. Each row carries the generated card id, the date as
            // date-only text and EndTime as TimeEnd.
            ExtraHourBll.Instance.DownloadCompetence(new Dictionary<int, ExtraHour> { { e1, oh }, { e2, oh } });
            var ex = Tasks(dev2);
            Assert.Equal(new[] { "SetExtraPeriod" }, Cmds(ex));
            var rows = Payload(ex, 0, "TabExtraPeriod");
            Assert.Equal(new[] { FunTools.GenerateCardID("18100011"), FunTools.GenerateCardID("18100012") }, rows.Select(x => (string)x["CardID"]));
            Assert.Equal("2026-12-05", (string)rows[0]["Date"]);
            Assert.Equal("21:00", (string)rows[1]["TimeEnd"]);
        }

        [Fact]
        public void Job19_meeting_attendee_access()
        {
            LoginUtil._user = new User { KeyId = 1, IsAdmin = true };
            int dev = Dev("j10D19");
            int gid = CompetenceListAuthorityGroupBll.Instance.AddGroup(new CompetenceListAuthorityGroupModel { Name = "j10会议室" }, out _);
            CompetenceListAuthorityBll.Instance.AddBatchCompenteneD(new CompetenceListAuthorityModel { ObjectID = gid, WeekID = 1 }, dev + "-2");
            int e = Emp("j10E19", "19100001"), e2 = Emp("j10E19b", "19100002");
            Emp("j10E19c", "19100003");
            var a = CompetenceListAuthorityBll.Instance;
            // The meeting door rule uses PermID 1901 on the group's only door, reader 2.
            a.SetMeetingDeviceCom(gid, 1901);
            // Only the two listed employees are sent, not the third. Names come from EmpName,
            // which Emp sets to the EmpNo. The start time goes into ValidTimes, the end into
            // ValidPeriodEnd.
            a.SetMeetingEmpCom(1901, gid, e + "," + e2, "2026-12-08 09:00", "2026-12-08 11:00");
            var t = Tasks(dev);
            Assert.Equal(new[] { "SetCompetence", "SetEmpCompetence" }, Cmds(t));
            var door = Payload(t, 0, "TabPermission").Single();
            Assert.Equal(2, (int)door["ReaderID"]);
            Assert.Equal(1901, (int)door["PermID"]);
            var users = Payload(t, 1, "TabUserPermInfo");
            Assert.Equal(new[] { "j10E19", "j10E19b" }, users.Select(u => (string)u["Name"]).OrderBy(x => x));
            var me = users.Single(u => (string)u["Name"] == "j10E19");
            Assert.Equal(FunTools.GenerateCardID("19100001"), (string)me["CardID"]);
            Assert.Equal("2026-12-08 09:00", (string)me["ValidTimes"]);
            Assert.Equal("2026-12-08 11:00", (string)me["ValidPeriodEnd"]);
            Assert.Equal(1901, (int)me["PermID"]);

            int mark = LastTask();
            // An unknown group id queues nothing, even with null times.
            a.SetMeetingDeviceCom(999999, 1902);
            a.SetMeetingEmpCom(1902, 999999, e.ToString(), null, null);
            Assert.Equal(mark, LastTask());
        }
    }
}
