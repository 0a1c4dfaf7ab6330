/*
 * Integration tests for business-layer classes. They run against the database prepared by
 * TestDb.Start and against in-process device classes (ParkStub, LcdStub, LinuxFaceStub,
 * HQFaceStub, AndroidFaceStub) listening on loopback ports. The facts seed rows with distinctive
 * ID and name prefixes, call the business methods, then read results back through the three SQL
 * helpers or through the device objects' recorded state. State is shared across facts in several
 * ways: the static InterfaceHelper.Domain, appSettings written into the exe config file, static
 * events on FaceTaskBll, LCDHelper and HQFaceBll (each subscribed and then removed in a finally),
 * and a lock-guarded flag that builds native libraries once. The nested Host class runs an FTP
 * server process and two background loops on a UDP socket, and the face push and delete calls need
 * both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuameNex.Bll.Access684;
using Newtonsoft.Json.Linq;
using System.Configuration;
using QuameNex.Access684.Bll;
using QuameNex.Bll;
using QuameNex.Bll.Access683;
using QuameNex.Bll.Face;
using QuameNex.Bll.Park;
using QuameNex.Common.Data;
using QuameNex.Model;
using QuameNex.Model.Face;
using QuameNex.Model.Park;
using QuameNex.Stubs.Devices;
using Xunit;
using static Xunit.Assert;

namespace QuameNex.Tests
{
    /// <summary>
    /// xUnit constructs this class anew for every fact, so no instance state carries between tests.
    /// Sharing happens only through statics, the database and the config file.
    /// </summary>
    public class Jobs45to56Tests
    {
        /// <summary>
        /// Runs before each fact because xUnit creates one instance per test.
        /// </summary>
        public Jobs45to56Tests() { TestDb.Start(); }

        static DataTable Sql(string sql, object p = null) { return DataBaseCom._db.ExecuteDataTable(sql, p); }
        static int Int(string sql, object p = null) { return Convert.ToInt32(DataBaseCom._db.ExecuteScalar(sql, p)); }
        static void Exec(string sql, object p = null) { DataBaseCom._db.ExecuteNonQuery(sql, p); }

        /// <summary>
        /// Covers face terminal add, edit and delete, the area tree, ad schedules, looking up a
        /// terminal from a task ID, and door details for a terminal address.
        /// </summary>
        [Fact]
        public void Job45_face_terminals_areas_and_ad_schedules()
        {
            // Identities are assigned in insertion order, so the second terminal's ID must be
            // larger than the first.
            int a = FaceDeviceBll.Add(new FaceDevListModel { DevIP = "127.0.45.1", DevName = "J45门口", DevType = "FaceL", CommunicatePwd = "p1" });
            int b = FaceDeviceBll.Add(new FaceDevListModel { DevIP = "127.0.45.2", DevName = "J45后门", DevType = "HQFace", HQDevId = 7 });
            True(a > 0 && b > a);
            // Adding a terminal whose address already exists returns the existing row's ID instead
            // of inserting, even though the name and type differ.
            Equal(a, FaceDeviceBll.Add(new FaceDevListModel { DevIP = "127.0.45.1", DevName = "again" }));
            Contains(FaceDeviceBll.GetTypeAll("HQFace"), d => d.ID == b && d.HQDevId == 7);
            // Edit locates the row by ID and rewrites its name and HQDevId, from 7 to 8 here.
            FaceDeviceBll.Edit(new FaceDevListModel { ID = b, DevIP = "127.0.45.2", DevName = "J45侧门", DevType = "HQFace", HQDevId = 8 });
            Equal("J45侧门", FaceDeviceBll.GetWhere(" AND ID=" + b).Single().DevName);
            // Delete returns the affected row count, which is 1 for a single ID.
            Equal(1, FaceDeviceBll.Delete(b));
            DoesNotContain(FaceDeviceBll.GetAll(), d => d.ID == b);

            int area = FaceAreaBll.Add(new FaceAreaModel { Name = "J45楼", PID = 0, TreeLevel = 1 });
            FaceAreaBll.Add(new FaceAreaModel { Name = "J45层", PID = area, TreeLevel = 2 });
            // Edit passes no PID, but the later check still finds the child under the parent ID,
            // so the child row is untouched. Deleting the parent returns 1 and the child's fate is
            // not checked.
            Equal(1, FaceAreaBll.Edit(new FaceAreaModel { ID = area, Name = "J45大楼", TreeLevel = 1 }));
            Contains(FaceAreaBll.GetAll(), x => x.Name == "J45层" && x.PID == area);
            Equal(1, FaceAreaBll.Delete(area));

            // The second schedule has no start or end date, so the date fields are optional for
            // Add.
            int s1 = AdvScheduleBll.Add(new AdvSchedule { Name = "J45广告", StartDate = "2026-01-01", EndDate = "2026-02-01", ContentType = 1, Text = "欢迎" });
            int s2 = AdvScheduleBll.Add(new AdvSchedule { Name = "J45图片", ContentType = 2, Image = "a.jpg" });
            var s = AdvScheduleBll.Get(s1); s.Text = "再见";
            Equal(1, AdvScheduleBll.Edit(s));
            Equal("再见", AdvScheduleBll.Get(s1).Text);
            // Delete takes a comma-separated ID list and returns the number of rows removed. Here
            // the list mixes a bare ID with a quoted one, and both schedules go, giving 2.
            Equal(2, AdvScheduleBll.Delete(s1 + ",'" + s2 + "'"));
            Null(AdvScheduleBll.Get(s2));

            FaceDeviceBll.Add(new FaceDevListModel { DevIP = "127.0.45.9", DevName = "J45任务", DevType = "AD" });
            // Writes a task row straight through the data layer for the terminal's address. The
            // returned task ID is then the key for GetByTaskID.
            int task = QuameNex.Dal.FaceDevListDal.Instance.InsertQuameNex_FaceTask("import_employee", "t", "127.0.45.9", 1, "", 0, "", "");
            Equal("J45任务", FaceDeviceBll.GetByTaskID(task.ToString()).DevName);
            // Task ID 0 matches nothing and gives null. An empty string instead gives an object
            // whose DevIP is null, so callers must check both.
            Null(FaceDeviceBll.GetByTaskID("0"));
            Null(FaceDeviceBll.GetByTaskID("").DevIP);
            // Seeds a controller with serial SN45 whose door 2 is bound to the terminal address
            // through FaceIP. GetDoorInfo returns the door name together with the controller
            // serial in column SN, so the joined text reads J45门SN45.
            Exec("INSERT INTO DeviceList(DeviceID,DeviceName,DeviceSerialNumber,AreaID) VALUES(4500,'J45控制器','SN45',1); INSERT INTO DoorList(DeviceID,DoorNo,DoorName,FaceIP) VALUES(4500,2,'J45门','127.0.45.9')");
            Equal("J45门SN45", string.Concat(FaceDeviceBll.GetDoorInfo("127.0.45.9").Rows.Cast<DataRow>().Select(r => r["DoorName"] + "" + r["SN"])));
            // An address bound to no door gives an empty table rather than null.
            Equal(0, FaceDeviceBll.GetDoorInfo("127.0.45.99").Rows.Count);
        }

        /// <summary>
        /// Covers elevator permission groups, card-to-group assignments, card/group relations and
        /// the Cardlist sent flag.
        /// </summary>
        [Fact]
        public void Job51_elevator_groups_and_card_lists()
        {
            var g = TKCompetenceGroupBll.Instance;
            // AddGroup returns JSON text, so Success and the new group ID under Data are read by
            // parsing it.
            var r = JObject.Parse(g.AddGroup(new TKCompetenceGroupModel { CompetenceGroupName = "J51一层" }));
            True((bool)r["Success"]);
            int gid = (int)r["Data"];
            int gid2 = (int)JObject.Parse(g.AddGroup(new TKCompetenceGroupModel { CompetenceGroupName = "J51二层" }))["Data"];
            // A duplicate name is refused both on add and when renaming another group to it. The
            // reply text contains 已存在. Renaming to a free name succeeds.
            Contains("已存在", g.AddGroup(new TKCompetenceGroupModel { CompetenceGroupName = "J51一层" }));
            Contains("已存在", g.UpdateGroup(new TKCompetenceGroupModel { CompetenceGroupID = gid2, CompetenceGroupName = "J51一层" }));
            Contains("UpdateSuccess", g.UpdateGroup(new TKCompetenceGroupModel { CompetenceGroupID = gid2, CompetenceGroupName = "J51三层" }));

            var c = TKCardListBll.Instance;
            // UpdateCardList acts as an upsert: the first call for a card and device reports
            // AddSuccess, and a second call for the same pair reports UpdateSuccess and moves the
            // card to gid2.
            Contains("AddSuccess", c.UpdateCardList(new TKCardListModel { CardNo = "J51C1", DeviceID = 51, CompetenceGroupID = gid }));
            Contains("UpdateSuccess", c.UpdateCardList(new TKCardListModel { CardNo = "J51C1", DeviceID = 51, CompetenceGroupID = gid2 }));
            c.UpdateCardList(new TKCardListModel { CardNo = "J51C2", DeviceID = 52, CompetenceGroupID = gid });
            Equal(gid2, c.GetWhere(" AND CardNo='J51C1'").Single().CompetenceGroupID);
            True(c.HasCardGroupBy("J51C2"));
            // The group cannot be deleted while card J51C2 still points at it, and the reply
            // contains 已经使用. Once that card is removed, DeleteGroup succeeds.
            Contains("已经使用", g.DeleteGroup(gid));
            c.Delete("J51C2", 52);
            Contains("DeleteSuccess", g.DeleteGroup(gid));
            int id = c.GetWhere(" AND CardNo='J51C1'").Single().ID;
            // The card list's DeleteGroup takes the card row ID. A second call on the same ID
            // reports DeleteFailed because the row is already gone.
            Contains("DeleteSuccess", c.DeleteGroup(id));
            Contains("DeleteFailed", c.DeleteGroup(id));
            // A card with no group is added on device 53. After ClearDevice(53), HasCardGroupBy
            // reports false for it.
            c.UpdateCardList(new TKCardListModel { CardNo = "J51C3", DeviceID = 53 });
            c.ClearDevice(53);
            False(c.HasCardGroupBy("J51C3"));

            // Relates two cards to group 5100. GetAllCardPermGroupRelates returns a dictionary
            // from group ID to card numbers, in the order they were added.
            g.AddCardPermGroupRelate(new List<string> { "J51A", "J51B" }, 5100);
            var rel = g.GetAllCardPermGroupRelates();
            Equal(new[] { "J51A", "J51B" }, rel[5100]);
            // The relation rows' IDs are read straight from TK_Card_PermGroup and passed back
            // joined with comma and space. After that the group key disappears from the
            // dictionary.
            var ids = Sql("SELECT ID FROM TK_Card_PermGroup WHERE GroupID=5100").Rows.Cast<DataRow>().Select(x => x[0].ToString());
            g.DeleteCardPermGroupRelate(string.Join(", ", ids));
            False(g.GetAllCardPermGroupRelates().ContainsKey(5100));

            // The flag starts at 0. After UpdateIsTKSended(true) the column reads back as a
            // boolean true, not as the number 1.
            Exec("INSERT INTO Cardlist(CardID,IsTKSended) VALUES('J51K',0)");
            CardlistBll.Instance.UpdateIsTKSended("J51K", true);
            Equal(true, Sql("SELECT IsTKSended FROM Cardlist WHERE CardID='J51K'").Rows[0][0]);
        }

        /// <summary>
        /// Covers the 683 tables: controllers, readers, common right groups, per-employee door and
        /// group rights, and right-download rows.
        /// </summary>
        [Fact]
        public void Job56_legacy_683_rights()
        {
            // Controller 5601 has two readers, and only reader 56011 belongs to common right group
            // J56组.
            Exec("INSERT INTO DDriveList(DriveID,DriveName) VALUES(5601,'J56控制器'); INSERT INTO DReaderList(ReaderID,DriveID,ReaderName) VALUES(56011,5601,'一门'); INSERT INTO DReaderList(ReaderID,DriveID,ReaderName) VALUES(56012,5601,'二门'); INSERT INTO CommonRights(GName,ReaderID) VALUES('J56组',56011)");
            Contains(DeviceBll.Instance.GetAll(), d => d.DriveID == 5601);
            Equal(2, DoorBll.Instance.GetByDeviceID(5601).Count);
            Contains(DoorBll.Instance.GetAll(), d => d.ReaderID == 56012);
            // GetDoorNotInCommonRights lists readers with no CommonRights row, so it includes
            // 56012 and excludes 56011.
            var noGroup = DoorBll.Instance.GetDoorNotInCommonRights();
            Contains(noGroup, d => d.ReaderID == 56012);
            DoesNotContain(noGroup, d => d.ReaderID == 56011);
            Single(CommonRightsBll.Instance.GetAll(" and GName='J56组'"));
            Empty(DoorBll.Instance.GetByEmpID(5699));

            // Employee 5699 gets two door rights. Removing by employee and reader leaves only
            // 56012, and removing by employee then leaves none.
            EmpRDoorsBll.Instance.AddEmpRDoors(5699, 56011);
            EmpRDoorsBll.Instance.AddEmpRDoors(5699, 56012);
            EmpRDoorsBll.Instance.DeleteByEmpIDAndReaderID(5699, 56011);
            Equal(56012, EmpRDoorsBll.Instance.GetByEmpID(5699).Single().ReaderID);
            EmpRDoorsBll.Instance.DeleteByEmpID(5699);
            Empty(EmpRDoorsBll.Instance.GetByEmpID(5699));
            EmpRGroupsBll.Instance.AddEmpRGroups(5699, "J56组");
            // A group name containing an apostrophe has to survive both add and delete by name,
            // leaving only J56组.
            EmpRGroupsBll.Instance.AddEmpRGroups(5699, "J56'乙");
            EmpRGroupsBll.Instance.DeleteByEmpIDAndGName(5699, "J56'乙");
            Equal("J56组", EmpRGroupsBll.Instance.GetByEmpID(5699).Single().GName);
            EmpRGroupsBll.Instance.DeleteByEmpID(5699);
            Empty(EmpRGroupsBll.Instance.GetByEmpID(5699));

            // The one-argument overload and the card/number overload each insert one row, giving
            // two. Ordered by CardID, the J56CARD row is second, and its Status starts at 0.
            RightDown683Bll.Instance.AddRightDown683(5699);
            RightDown683Bll.Instance.AddRightDown683(5699, "J56CARD", "J56NO");
            var rows = Sql("SELECT CardID,EmpNo,Status FROM RightDown683 WHERE EmpID=5699 ORDER BY CardID");
            Equal(2, rows.Rows.Count);
            Equal("J56CARD", rows.Rows[1]["CardID"]);
            Equal(0, rows.Rows[1]["Status"]);
        }

        /// <summary>
        /// Gets a free loopback port by binding port 0, reading the assigned port and releasing the
        /// listener so the caller can bind it.
        /// </summary>
        static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }

        /// <summary>
        /// Starts a ParkStub on a free port with one lot of 80 spaces and points the static
        /// InterfaceHelper.Domain at it. Every later platform call in the process then goes to this
        /// stub until another test changes Domain.
        /// </summary>
        static ParkStub Park(string parkId, string ukey)
        {
            var stub = new ParkStub(FreePort()); stub.Start();
            stub.AddLot(parkId, ukey, parkId + "车场", 80);
            InterfaceHelper.Instance.Domain = "127.0.0.1:" + stub.Port;
            return stub;
        }

        /// <summary>
        /// Covers fetching a parking lot and its channels from the platform, syncing channels
        /// locally, opening a barrier, and editing, disabling and deleting local lots.
        /// </summary>
        [Fact]
        public void Job52_parking_lots_and_channels_with_the_platform()
        {
            using (var stub = Park("J52P", "k52"))
            {
                stub.AddChannel("J52P", "J52C1", "东入口", "01", "127.0.52.1", "01");
                stub.AddChannel("J52P", "J52C2", "东出口", "02");
                var api = InterfaceHelper.Instance;
                // A wrong key still returns a park object, whose name holds the failure text 同步失败
                // instead of the lot name.
                Equal("同步失败", api.GetPark("J52P", "wrong").park_name);
                var park = api.GetPark("J52P", "k52");
                Equal(80, park.total_lots);
                // Fields the platform reply does not carry are filled in before the lot is stored
                // locally.
                park.ukey = "k52"; park.IP = api.Domain; park.State = 1; park.Creator = "admin";
                ParkingBll.Instance.AddPark(park);
                // CheckOnline returns an empty string when the lot answers and an error text
                // (签名错误) when the key is wrong.
                Equal("", api.CheckOnline("J52P", "k52"));
                Equal("签名错误", api.CheckOnline("J52P", "bad"));

                var channels = api.GetChannel("J52P", "k52");
                Equal(2, channels.Count);
                // An unknown park ID gives an empty channel list rather than null.
                Empty(api.GetChannel("J52X", "k52"));
                // Ordered by lane number, the two synced channels come back with the in/out marks
                // 入库 and 出.
                ChannelBll.Instance.UpdateList("J52P", channels, "admin");
                var table = ChannelBll.Instance.GetTable("J52P");
                Equal(new[] { "入库", "出" }, table.Rows.Cast<DataRow>().OrderBy(r => r["车道编号"]).Select(r => r["进出标记"]));
                // The second channel is dropped and the first renamed, then the list is synced
                // again. Exactly one local row remains, with the new name, so UpdateList removes
                // channels missing from the list as well as updating the rest.
                channels.RemoveAt(1); channels[0].channelname = "东大门";
                ChannelBll.Instance.UpdateList("J52P", channels, "admin");
                Equal("东大门", ChannelBll.Instance.GetTable("J52P").Rows.Cast<DataRow>().Single()["车道名称"]);

                // Sets the static logged-in user before operating a channel.
                LoginUtil._user = new User { UserOperatorID = 52, TrueName = "J52管理员" };
                // Opening J52C1 returns an empty string. The stub then holds one door operation
                // carrying the device address given to AddChannel.
                Equal("", api.OperateChannel("J52C1", 1, "J52P", "k52", "放行"));
                Equal("127.0.52.1", (string)stub.Lots["J52P"].DoorOperations.Single()["deviceip"]);
                // A channel that exists only in the local table and not on the platform is
                // reported as 通道不存在.
                ChannelBll.Instance.Add(new ChannelModel { channelid = "J52C9", parkId = "J52P", channelname = "旧道" });
                Equal("通道不存在", api.OperateChannel("J52C9", 0, "J52P", "k52", ""));

                // Edit rewrites the address, key and picture, and Get returns the picture bytes
                // unchanged.
                ParkingBll.Instance.Edit("J52P", api.Domain, "k52", new byte[] { 1, 2 });
                Equal(new byte[] { 1, 2 }, ParkingBll.Instance.Get("J52P").Picture);
                // With false, GetTable gives the display form, where State 1 is rendered as 启用.
                // The default form has exactly three columns.
                Equal("启用", ParkingBll.Instance.GetTable(" AND parkid='J52P'", false).Rows[0]["车场状态"]);
                Equal(3, ParkingBll.Instance.GetTable(" AND parkid='J52P'").Columns.Count);
                // A disabled lot is left out of GetAllValid.
                ParkingBll.Instance.Enable("J52P", false);
                DoesNotContain(ParkingBll.Instance.GetAllValid(), p => p.parkid == "J52P");
                ParkingBll.Instance.AddPark(new ParkingModel { parkid = "J52Q", park_name = "二号" });
                // The ID text carries its own inner quotes, so one call names both J52Q and J52Z.
                // J52Q is removed, and the absent J52Z causes no error.
                ParkingBll.Instance.Delete("J52Q','J52Z");
                Null(ParkingBll.Instance.Get("J52Q"));
            }
        }

        /// <summary>
        /// Covers staff cars, visitor cars and blacklisted cars, both locally and on the platform,
        /// plus period-extension logs.
        /// </summary>
        [Fact]
        public void Job53_staff_visitor_and_blacklisted_cars()
        {
            // Car type 5301 lets the car table show a type name instead of a number.
            Exec("INSERT INTO Park_CarType(CarType,TypeName) VALUES(5301,'J53月租车')");
            using (var stub = Park("J53P", "k53"))
            {
                ParkingBll.Instance.AddPark(new ParkingModel { parkid = "J53P", park_name = "J53车场", ukey = "k53", IP = InterfaceHelper.Instance.Domain, State = 1 });
                // The channel number 07 is the one each car post below passes.
                ChannelBll.Instance.Add(new ChannelModel { channelid = "J53C", parkId = "J53P", channelno = "07" });
                int empId = Int("INSERT INTO Employee(EmpNo,EmpName) VALUES('J53E','J53张三'); SELECT SCOPE_IDENTITY()");
                var cars = EmpCarBll.Instance;
                // GetNewOwnerNo returns a numeric string that advances once per added car.
                // Starting from 100, for example, it reads 102 after the two adds.
                string no = cars.GetNewOwnerNo();
                foreach (var c in new[] { "粤B53001", "粤B53002" })
                {
                    var car = new EmployeeCarModel { EmpId = empId, ParkId = "J53P", CarNo = c, CarType = 5301, Period = "2030-01-01" };
                    cars.Add(car);
                    // Each car is also posted to the platform, and an empty reply means the post
                    // was accepted.
                    Equal("", InterfaceHelper.Instance.PostCarInfo(new CarModel(car, 1, "J53张三", "07"), "k53"));
                }
                Equal((int.Parse(no) + 2).ToString(), cars.GetNewOwnerNo());
                // Posting a car the platform already holds returns 车辆已存在.
                Equal("车辆已存在", InterfaceHelper.Instance.PostCarInfo(new CarModel(cars.Get("J53P", "粤B53001"), 1, "", ""), "k53"));
                True(cars.IsEmpCar("粤B53002"));
                // In this test GetCarType returns 1 for an employee car, 2 for a visitor car, 3
                // for a blacklisted car and 0 for an unknown plate.
                Equal(1, ParkingBll.Instance.GetCarType("J53P", "粤B53002"));
                Equal("J53月租车", cars.GetTable(" AND C.ParkId='J53P'", 1, 10).Rows[0]["车辆类型"]);
                Contains(cars.GetCarTypes(), t => t.CarType == 5301);

                // The period is extended and a delay log recorded, so the log queries below have
                // one row to find.
                var e = cars.Get("J53P", "粤B53001"); e.Period = "2031-01-01"; cars.Edit(e);
                cars.AddDelayLog(new EmpCarDelayLog { ParkId = "J53P", CarNo = "粤B53001", OldEndTime = "2030-01-01", NewEndTime = "2031-01-01", Operator = "J53op", OperateTime = "2026-05-03 10:00:00" });
                // Filters are park name, car number fragment, owner name fragment, operator and
                // day. The fragments 53001 and 张三 match the one log, while an unknown operator
                // matches none.
                Equal(1, cars.GetDelayLogCount("J53车场", "53001", "张三", "", "2026-05-03"));
                Equal(0, cars.GetDelayLogCount("J53车场", "", "", "nobody", "2026-05-03"));
                // Single spaces in the filter slots still return the log row, with the owner's
                // full name.
                Equal("J53张三", cars.GetDelayLogTable("J53车场", " ", " ", " ", "2026-05-03", 1, 10).Rows[0]["车主姓名"]);

                // The second car is removed from the platform first. DeleteByEmpIds then leaves
                // that car in the local table and removes the other one both locally and on the
                // platform. The trailing comma in the ID list is accepted.
                stub.Lots["J53P"].Cars.Remove("粤B53002");
                cars.DeleteByEmpIds(empId + ",");
                Equal(new[] { "粤B53002" }, cars.GetByParkId("J53P").Select(x => x.CarNo));
                Empty(stub.Lots["J53P"].Cars);

                var v = new VisitorCarModel { ParkId = "J53P", CarNo = "粤B53V01", VisitorName = "访客甲", StartTime = "2026-05-03 08:00", EndTime = "2026-05-03 18:00", EmpName = "J53张三" };
                VisitorCarBll.Instance.Add(v);
                Equal("", InterfaceHelper.Instance.AddVisitorCar(v, "k53"));
                // A visitor whose end time precedes the start time is refused with a non-empty
                // message.
                NotEqual("", InterfaceHelper.Instance.AddVisitorCar(new VisitorCarModel { ParkId = "J53P", StartTime = "2026-05-04", EndTime = "2026-05-03" }, "k53"));
                v.IsSended = true; VisitorCarBll.Instance.Edit(v);
                True(VisitorCarBll.Instance.Get(v.Id).IsSended);
                Equal(2, ParkingBll.Instance.GetCarType("J53P", "粤B53V01"));
                Equal(1, VisitorCarBll.Instance.GetTable(" AND C.ParkId='J53P'", 1, 10).Rows.Count);
                VisitorCarBll.Instance.Delete(v.Id);
                Empty(VisitorCarBll.Instance.GetWhere(" AND ParkId='J53P'"));

                var bl = BlackListCarBll.Instance;
                // The blacklist has its own owner-number counter, which advances by one per add.
                string bno = bl.GetNewOwnerNo();
                bl.Add(new BlackListCarModel { ParkId = "J53P", CarNo = "粤B53X01", OwnerName = "黑", DefriendReason = "逃费" });
                Equal((int.Parse(bno) + 1).ToString(), bl.GetNewOwnerNo());
                True(bl.IsBlackListCar("粤B53X01", "J53P"));
                // Blacklisting applies per park, so the same plate is not blacklisted in another
                // park.
                False(bl.IsBlackListCar("粤B53X01", "J53Q"));
                Equal(3, ParkingBll.Instance.GetCarType("J53P", "粤B53X01"));
                Equal(0, ParkingBll.Instance.GetCarType("J53P", "粤B00000"));
                Equal("逃费", bl.GetTable(" AND C.ParkId='J53P'", 1, 10).Rows[0]["拉黑理由"]);
            }
        }

        /// <summary>
        /// Covers in-lot and in/out reports, parking duration text, entry remarks and the channel
        /// operation log.
        /// </summary>
        [Fact]
        public void Job54_in_out_reports_and_channel_log()
        {
            Exec("INSERT INTO Park_CarType(CarType,TypeName) VALUES(5401,'J54临时车')");
            ParkingBll.Instance.AddPark(new ParkingModel { parkid = "J54P", park_name = "J54车场", State = 1 });
            ChannelBll.Instance.Add(new ChannelModel { channelid = "J54C", parkId = "J54P", channelname = "北口" });
            // The third record uses the current time, so it falls inside any range that ends after
            // today.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Seeds four records. Car 54001 enters and leaves on one day and enters again the next
            // day without leaving. Car 54002 enters now with an image. Car 54003 has no channel
            // ID.
            Exec(@"INSERT INTO Park_InOutRecord(park_id,car_number,car_type,in_time,in_channel,in_channel_id,in_Remark,out_time,out_channel) VALUES('J54P','粤B54001',5401,'2026-05-01 08:00:00','北口','J54C','','2026-05-01 10:30:00','南口');
INSERT INTO Park_InOutRecord(park_id,car_number,car_type,in_time,in_channel,in_channel_id,in_Remark) VALUES('J54P','粤B54001',5401,'2026-05-02 08:00:00','北口','J54C','');
INSERT INTO Park_InOutRecord(park_id,car_number,car_type,in_time,in_channel,in_channel_id,in_Remark,in_image) VALUES('J54P','粤B54002',5401,@now,'北口','J54C','','a.jpg');
INSERT INTO Park_InOutRecord(park_id,car_number,car_type,in_time,in_channel,in_Remark) VALUES('J54P','粤B54003',5401,'2026-05-02 09:00:00','北口','未入场')", new { now });
            var rep = ReportBll.Instance;
            // Over this range with a blank car filter, GetInCount reports 2. Filtering the table
            // by the fragment 54001 leaves one row, and that row shows the type name from
            // Park_CarType.
            Equal(2, rep.GetInCount("J54P", "2026-05-01", "2099-01-01", " "));
            var inTable = rep.GetInTable("J54P", "2026-05-01", "2099-01-01", "54001", 1, 10);
            Equal("J54临时车", inTable.Rows.Cast<DataRow>().Single()["车辆类型"]);
            // GetInOutCount counts all four rows in the range.
            Equal(4, rep.GetInOutCount("J54P", "2026-05-01", "2099-01-01", ""));
            // Limiting the range to the first day leaves the completed visit. Entry at 08:00 and
            // exit at 10:30 is rendered as 2小时30分钟.
            var io = rep.GetInOutTable("J54P", "2026-05-01 00:00", "2026-05-01 23:59", "", 1, 10);
            Equal("2小时30分钟", io.Rows.Cast<DataRow>().Single()["停车时长"]);
            // UpdateInRemark writes the remark by channel ID. The check reads the 54002 row, which
            // entered through J54C.
            rep.UpdateInRemark("手动放行", "J54C");
            // The identity is read as a long and then narrowed to int for the parameter and for
            // Get.
            int id = (int)(long)Convert.ToInt64(Sql("SELECT Id FROM Park_InOutRecord WHERE car_number='粤B54002'").Rows[0][0]);
            Equal("手动放行", Sql("SELECT in_Remark FROM Park_InOutRecord WHERE Id=@id", new { id }).Rows[0][0]);
            Equal("a.jpg", rep.Get(id).in_image);

            // Adds three records with types 0, 1, 0, reasons r0 to r2, and days one to three.
            for (int i = 0; i < 3; i++)
                ChannelBll.Instance.AddRecord(new OperateRecord { ChannelId = "J54C", OperateType = i % 2, Reason = "r" + i, Operator = "J54op", OperateTime = "2026-05-0" + (i + 1) });
            Equal(3, ChannelBll.Instance.GetOperateRecordsCount("J54C"));
            // Page 1 of size 2 lists newest first, giving r2 then r1. The second row is r1, whose
            // type 1 shows as 开闸.
            var page = ChannelBll.Instance.GetOperateRecords("J54C", 1, 2);
            Equal(new[] { "r2", "r1" }, page.Rows.Cast<DataRow>().Select(r => r["备注"]));
            Equal("开闸", page.Rows[1]["事项"]);
            // The channel table shows the operator from the latest record.
            Equal("J54op", ChannelBll.Instance.GetTable("J54P").Rows[0]["操作人"]);
        }

        /// <summary>
        /// Replaces an appSettings key in the test host's exe config file and refreshes the
        /// section, so the next ConfigurationManager.AppSettings read sees the new value. The file
        /// keeps the change for later tests in the same run.
        /// </summary>
        static void Setting(string key, string value)
        {
            var cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            cfg.AppSettings.Settings.Remove(key); cfg.AppSettings.Settings.Add(key, value); cfg.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Covers LCD screen records, their ad rows, and the LCDHelper network calls against an
        /// LcdStub: discovery, online check, text and video ads, and config.
        /// </summary>
        [Fact]
        public void Job55_lcd_screens_and_adverts()
        {
            ParkingBll.Instance.AddPark(new ParkingModel { parkid = "J55P", park_name = "J55车场", State = 1 });
            ChannelBll.Instance.Add(new ChannelModel { channelid = "J55C", parkId = "J55P", channelname = "J55入口" });
            var lcd = LCDBll.Instance;
            // Two screens share one channel. The second has no port, so Port is optional for Add.
            lcd.Add(new LCDModel { Name = "J55屏一", IP = "127.0.0.55", Port = 8090, ChannelId = "J55C", CreateTime = "2026-05-05" });
            lcd.Add(new LCDModel { Name = "J55屏二", IP = "127.0.0.56", ChannelId = "J55C" });
            // IDs are picked by name prefix. The later location check needs ids[0] to be screen
            // one, because only that screen is edited.
            var ids = lcd.GetWhere(" AND Name LIKE 'J55%'").Select(x => x.ID).ToList();
            var one = lcd.GetWhere(" AND ID=" + ids[0]).Single(); one.Location = "一楼"; one.City = "深圳"; one.WeatherUrl = "http://w/x?c=1";
            lcd.Edit(one);
            Equal(2, lcd.GetCount(" AND ChannelId='J55C'"));
            Equal("一楼", lcd.GetTable(" AND D.ChannelId='J55C'", 1, 10).Rows.Cast<DataRow>().Single(r => (string)r["设备名称"] == "J55屏一")["设备位置"]);
            // One ad is written for every ID in the comma list, and the trailing comma is
            // accepted. The next check confirms both screens got the text.
            LCDAdvBll.Instance.Edit(new LCDAdModel { Text1 = "欢迎", File1 = "a.mp4", HasAdv = true, UpdateTime = "2026-05-05" }, string.Join(",", ids) + ",");
            All(LCDAdvBll.Instance.GetWhere(" AND LCDDevID IN(" + string.Join(",", ids) + ")"), a => Equal("欢迎", a.Text1));
            Equal(2, LCDAdvBll.Instance.GetTable(" AND D.ChannelId='J55C'", 1, 10).Rows.Count);
            // Deleting a screen also removes its ad row.
            lcd.Delete(ids[1]);
            Empty(LCDAdvBll.Instance.GetWhere(" AND LCDDevID=" + ids[1]));

            int probe = FreePort();
            // The probe port and scan address reach LCDHelper through appSettings and match the
            // port the stub's probe listens on.
            Setting("LCDProbePort", probe.ToString()); Setting("LCDScanAddress", "127.0.0.55");
            using (var stub = new LcdStub("127.0.0.55"))
            {
                stub.Start(); stub.StartProbe("127.0.0.55", probe);
                // Screens reported by the static event are collected in a blocking collection, so
                // the test can wait up to 5 seconds for each one.
                var found = new System.Collections.Concurrent.BlockingCollection<LCDDev>();
                LCDHelper.Delegate_RcvMsg h = d => found.Add(d);
                LCDHelper.Event_RcvMsg_Dev += h;
                try
                {
                    var helper = LCDHelper.Instance;
                    // Scan and CheckOnline each have to raise one device event, and the first one
                    // carries the scanned address.
                    helper.Scan();
                    True(found.TryTake(out LCDDev dev, 5000));
                    Equal("127.0.0.55", dev.ip);
                    helper.CheckOnline("127.0.0.55");
                    True(found.TryTake(out dev, 5000));

                    // SetTextAdv sends its text lines in order, so the second line lands at index
                    // 1 on the stub.
                    True(helper.SetTextAdv("127.0.0.55", "欢迎", "光临", "", "4").success);
                    Equal("光临", stub.Texts[1]);
                    string dir = Directory.CreateTempSubdirectory("j55").FullName;
                    string f1 = Path.Combine(dir, "a.mp4"), f2 = Path.Combine(dir, "b.jpg");
                    File.WriteAllBytes(f1, new byte[] { 1, 2, 3 }); File.WriteAllBytes(f2, new byte[] { 4 });
                    // SetVideoAdv uploads the file contents keyed by file name. The stub stores
                    // the video's bytes unchanged.
                    True(helper.SetVideoAdv("127.0.0.55", f1, f2, null).success);
                    Equal(new byte[] { 1, 2, 3 }, stub.Videos["a.mp4"]);
                    True(helper.DeleteVideoAdv("127.0.0.55", "b.jpg").success);
                    // Deleting the same file a second time fails. ClearVideoAdv then empties the
                    // stub's videos.
                    False(helper.DeleteVideoAdv("127.0.0.55", "b.jpg").success);
                    True(helper.ClearVideoAdv("127.0.0.55").success);
                    Empty(stub.Videos);

                    // SetConfig is static. Without a password it succeeds and sets the location to
                    // the city. An explicit wrong password returns 密码错误. An address with no stub
                    // still reports success.
                    True(LCDHelper.SetConfig("127.0.0.55", one.WeatherUrl, one.City).success);
                    Equal("深圳", (string)stub.Config["location"]);
                    Equal("密码错误", LCDHelper.SetConfig("127.0.0.55", one.WeatherUrl, one.City, "bad").msg);
                    True(LCDHelper.SetConfig("127.0.0.99", "", "x").success);
                }
                finally { LCDHelper.Event_RcvMsg_Dev -= h; }
            }
        }

        /// <summary>
        /// Writes a tiny file with the JPEG start and end markers, FF D8 and FF D9, so face APIs
        /// that read an image path have a file to read.
        /// </summary>
        static string Jpeg(string dir, string name)
        {
            string f = Path.Combine(dir, name);
            File.WriteAllBytes(f, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            return f;
        }

        /// <summary>
        /// Covers the Linux terminal admin API against a LinuxFaceStub: password change, people,
        /// fingers, ID cards, network and device config, time, records, captures, status, firmware
        /// and reset.
        /// </summary>
        [Fact]
        public void Job48_linux_terminal_admin_api()
        {
            const string ip = "127.0.0.48";
            // Shorthand assertion that a response reports success.
            Action<LinuxFaceResponse> ok = r => True(r.IsSuccess);
            var api = LinuxFaceBll.Instance;
            using (var dev = new LinuxFaceStub(ip))
            {
                dev.Start();
                string dir = Directory.CreateTempSubdirectory("j48").FullName, img = Jpeg(dir, "p.jpg");
                // A wrong old password returns result -2. After the change succeeds, the old
                // password 12345678 is refused with -2 as well.
                Equal("-2", api.UpdatePwd(ip, "pw48", "wrong").result);
                ok(api.UpdatePwd(ip, "pw48"));
                var denied = api.GetAllPeople(ip, "12345678", 1, 10);
                False(denied.IsSuccess);
                Equal("-2", denied.result);

                ok(api.AddPeople(ip, "pw48", "4801", "C4801", "李四", img, "0", ""));
                // The extra arguments (flag true and an end time) make the stub store UserType 1
                // for this person.
                ok(api.AddPeople(ip, "pw48", "4802", "C4802", "王五", img, "0", "123", true, "2030-01-01 00:00:00"));
                // A missing image file makes AddPeople fail.
                False(api.AddPeople(ip, "pw48", "4803", "", "x", Path.Combine(dir, "none.jpg"), "0", "").IsSuccess);
                Equal("1", dev.People["4802"].UserType);
                Equal("李四", api.GetPeopleById(ip, "pw48", "4801").data[0].name);
                False(api.GetPeopleById(ip, "pw48", "4899").IsSuccess);
                Equal(2, api.GetAllPeople(ip, "pw48", 1, 10).count);
                ok(api.AddShowPic(ip, "pw48", "4801", img));
                // AddFinger records one finger for the person, and DeleteFinger then removes it.
                ok(api.AddFinger(ip, "pw48", "4801", "FPDATA", 1));
                True(dev.People["4801"].Fingers.Single().Value);
                ok(api.DeleteFinger(ip, "pw48", "4801"));
                // Blacklisting 4802 is what gives the status check below its one blacklisted user.
                ok(api.UpdateBlackById(ip, "pw48", "4802", 1));
                ok(api.SignIDCard(ip, "pw48", "440101199001011234", "李四", "2030-01-01"));
                Equal("李四", api.SelectIDCard(ip, "pw48", 1, 10, "440101199001011234").data.Single().name);
                ok(api.DeleteIDCard(ip, "pw48", "440101199001011234"));
                False(api.DeleteIDCard(ip, "pw48", "440101199001011234").IsSuccess);

                ok(api.NetConfig(ip, "pw48", ip, "127.0.0.1", "255.0.0.0", "127.0.0.1", 9000));
                var cfg = api.GetConfig(ip, "pw48");
                cfg.dev_name = "J48终端"; cfg.volume = 5; cfg.reboot_time = "03:00";
                ok(api.DevConfig(ip, "pw48", cfg));
                Equal("J48终端", api.GetConfig(ip, "pw48").dev_name);
                // SyncTime sets the device clock, and GetFirewareVersion then reports a time
                // starting at the synced date.
                ok(api.SyncTime(ip, "pw48", 0, "20300101080000"));
                StartsWith("2030-01-01", api.GetFirewareVersion(ip, "pw48").time);

                // Two recognitions are recorded. With filter 1, one alarm record is returned.
                // Deleting alarms in the synced day's window clears it, which means the records
                // are stamped with the synced clock.
                dev.Recognize("4801", 380); dev.Recognize("4899");
                Equal(1, api.GetAlarmRecords(ip, "pw48", 1, 10, "1").count);
                ok(api.DeleteAlarmRecordsByTime(ip, "pw48", "2030-01-01 00:00:00", "2030-01-02 00:00:00"));
                Equal(0, api.GetAlarmRecords(ip, "pw48", 1, 10, "1").count);
                Equal(1, api.GetRecords(ip, "pw48", 1, 10, "", "", "", "4801", 2).count);
                ok(api.TakePhoto(ip, "pw48"));
                False(string.IsNullOrEmpty(api.GetLastCapture(ip, "pw48").imageData));
                var st = api.GetStatus(ip, "pw48");
                // Two users, one blacklisted by UpdateBlackById, and one capture from TakePhoto.
                Equal(2, st.UserCount); Equal(1, st.BlackUserCount); Equal(1, st.CaptureFileCount);
                ok(api.ClearRecords(ip, "pw48"));
                Equal(0, api.GetRecords(ip, "pw48", 1, 10, "李四", "", "", "", 0).count);

                string fw = Path.Combine(dir, "fw.bin");
                File.WriteAllBytes(fw, new byte[] { 9, 8, 7 });
                // Firmware goes up with its MD5 as uppercase hex. The reported app version then
                // becomes the one passed.
                api.Update(ip, "pw48", fw, "2.0.0", Convert.ToHexString(System.Security.Cryptography.MD5.HashData(new byte[] { 9, 8, 7 })), "1");
                Equal("2.0.0", api.GetFirewareVersion(ip, "pw48").Appfs_Ver);
                ok(api.DeletePeople(ip, "pw48", "4802"));
                // ClearData removes every person the stub holds.
                ok(api.ClearData(ip, "pw48", 1, "", "", ""));
                Empty(dev.People);
                api.Restart(ip, "pw48");
                ok(api.ResetFactorySettings(ip, "pw48"));
            }
            // After the stub is disposed, calls to that address return result -250.
            Equal("-250", api.TakePhoto(ip, "12345678").result);
        }

        /// <summary>
        /// libc setenv changes the native process environment, so native libraries loaded in the
        /// process can read the variable.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
        /// <summary>
        /// Guards _native so the build script runs at most once per test process, even when facts
        /// run in parallel.
        /// </summary>
        static readonly object NativeLock = new object();
        static bool _native;

        /// <summary>
        /// Runs the native build script with the test output directory as its argument. A non-zero
        /// exit fails the calling test and leaves _native false, so the next caller tries the build
        /// again.
        /// </summary>
        static void BuildNative()
        {
            lock (NativeLock)
            {
                if (_native) return;
                var p = Process.Start("bash", new[] { Path.Combine(TestDb.Root, "stubs", "native", "build.sh"), AppContext.BaseDirectory });
                p.WaitForExit();
                Equal(0, p.ExitCode);
                _native = true;
            }
        }

        /// <summary>
        /// Covers the HQ terminal admin API against an HQFaceStub: password, persons, network,
        /// display, door and face parameters, system config, time, scan through native code,
        /// upgrade progress events, and factory reset.
        /// </summary>
        [Fact]
        public void Job49_hq_terminal_admin_api_scan_and_upgrade()
        {
            int port = FreePort();
            // HQ terminals are addressed as host:port, because the stub listens on a free port
            // instead of a fixed one.
            string ip = "127.0.0.1:" + port;
            Action<HQFaceResponse> ok = r => True(r.IsSuccess);
            var api = HQFaceBll.Instance;
            using (var dev = new HQFaceStub("127.0.0.1", port, "admin", 49))
            {
                dev.Start();
                string dir = Directory.CreateTempSubdirectory("j49").FullName, img = Jpeg(dir, "p.jpg");
                False(api.UpdatePwd(ip, "pw49", "wrong").IsSuccess);
                ok(api.UpdatePwd(ip, "pw49"));
                Equal(49, api.GetSysInfo(ip, "pw49").DeviceID);
                ok(api.AddPerson(ip, "pw49", 49, "4901", "C4901", "赵六", img));
                ok(api.AddPerson(ip, "pw49", 49, "4902", "C4902", "访客", img, 1, true, "2030-01-01 18:00:00"));
                // The end time passed as text reaches the stub in ISO form with a T separator.
                Equal("2030-01-01T18:00:00", (string)dev.Persons["4902"]["ValidEnd"]);
                Equal(2, api.GetPersonNum(ip, "pw49", 49).PersonNum);
                ok(api.DeletePerson(ip, "pw49", 49, "4901"));
                Equal(new[] { "4902" }, dev.Persons.Keys);

                ok(api.SetNetConfig(ip, "pw49", "127.0.0.1", "127.0.0.1", "255.0.0.0", 5001, port));
                // The listen port set in SetNetConfig reads back from GetNetConfig.
                Equal(5001, api.GetNetConfig(ip, "pw49").ListenPort);
                ok(api.SetDisplayConfig(ip, "pw49", new HQFaceDisplayConfig { Volume = 3, IPHide = 1 }));
                Equal(3, api.GetDisplayConfig(ip, "pw49").Volume);
                ok(api.SetDoorCondition(ip, "pw49", 34));
                Equal(34, api.GetDoorCondition(ip, "pw49"));
                ok(api.SetFaceParam(ip, "pw49", 2));
                Equal(2, api.GetFaceParam(ip, "pw49"));
                ok(api.SetSysCfg(ip, "pw49", new HQFaceSysCfg { LiveDetectType = 1, LedTimeBeg = "18:00" }));
                Equal("18:00", api.GetSysCfg(ip, "pw49").LedTimeBeg);
                ok(api.SetGeneralParam(ip, "pw49", 49, 7, 3));
                Equal(3, api.GetGeneralParam(ip, "pw49", 49).AutoRebootHour);
                var t = new DateTime(2030, 5, 6, 7, 8, 9);
                ok(api.SyncTime(ip, "pw49", t));
                // The device clock has to come back within 5 seconds of the synced time, allowing
                // for the round trip.
                True((api.GetTime(ip, "pw49") - t).Duration().TotalSeconds < 5);
                api.Restart(ip, "pw49", 49);
                ok(api.ClearPeople(ip, "pw49"));
                Empty(dev.Persons);

                BuildNative();
                // Before scanning, this sets the variable naming the HQ stub in
                // host:port:device-ID form.
                setenv("FACEGATE_DEVICES", "127.0.0.1:" + port + ":49", 1);
                var found = new List<FaceDevListModel>();
                // The callback adds under a lock because the list is not thread-safe.
                HQFaceBll.ScanCallBack onScan = m => { lock (found) found.Add(m); };
                HQFaceBll.Even_Scan += onScan;
                api.StartScan();
                api.StopScan();
                HQFaceBll.Even_Scan -= onScan;
                Contains(found, m => m.DevIP == ip && m.HQDevId == 49);

                var progress = new System.Collections.Concurrent.BlockingCollection<string>();
                // Each progress event adds either the error text or the rate as a string, so one
                // collection can hold both outcomes.
                HQFaceBll.UpgradeCallBack onUp = (err, msg, rate) => progress.Add(err ? msg : rate.ToString());
                HQFaceBll.Even_Upgrade += onUp;
                try
                {
                    // A wrong password makes UpGrade return 登录失败 in info.Detail at once.
                    Equal("登录失败", api.UpGrade(ip, "wrong", img).info.Detail);
                    string fw = Path.Combine(dir, "fw.bin");
                    File.WriteAllBytes(fw, new byte[3000]);
                    ok(api.UpGrade(ip, "pw49", fw));
                    string last = null;
                    // Drains progress until the rate 100 arrives or 10 seconds pass with no event.
                    // A timeout leaves last null and fails the next check.
                    while (last != "100" && progress.TryTake(out last, 10000)) { }
                    Equal("100", last);
                    // A missing file still returns success from UpGrade. The failure, 文件路径错误,
                    // arrives later through the upgrade event.
                    ok(api.UpGrade(ip, "pw49", Path.Combine(dir, "none.bin")));
                    True(progress.TryTake(out last, 10000));
                    Equal("文件路径错误", last);
                }
                finally { HQFaceBll.Even_Upgrade -= onUp; }

                // Requests a factory reset with all thirteen reset flags set.
                var r = api.ResetFactorySettings(ip, "pw49", true, true, true, true, true, true, true, true, true, true, true, true, true);
                True(r.IsSuccess);
            }
            // Once the stub is gone, AddPerson with a missing image fails.
            False(api.AddPerson(ip, "pw49", 49, "4903", "", "x", Path.Combine(Path.GetTempPath(), "none.jpg")).IsSuccess);
        }

        /// <summary>
        /// Checks that the face SDK singleton throws when the licence file is missing and stays
        /// uninitialised when the licence text is unusable. Then checks that face features still
        /// save through EmployeeBll.
        /// </summary>
        [Fact]
        public void Job50_ym_face_sdk_licence_is_refused()
        {
            BuildNative();
            string lic = Path.Combine("YMDll", "license.lic");
            // The file is deleted first, so getting Instance throws an exception derived from
            // IOException.
            if (File.Exists(lic)) File.Delete(lic);
            ThrowsAny<IOException>(() => QuameNex.Bll.Face.YMFaceSDK.SDKHelper.Instance);
            Directory.CreateDirectory("YMDll");
            // With unusable licence text, Instance is created but its private InitSuceess field,
            // read through reflection, is false. Later reads return the same object.
            File.WriteAllText(lic, "  no licence issued for this machine");
            var sdk = QuameNex.Bll.Face.YMFaceSDK.SDKHelper.Instance;
            False((bool)typeof(QuameNex.Bll.Face.YMFaceSDK.SDKHelper).GetField("InitSuceess", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sdk));
            Same(sdk, QuameNex.Bll.Face.YMFaceSDK.SDKHelper.Instance);

            int empId = Int("INSERT INTO Employee(EmpNo,EmpName) VALUES('J50E','J50') ; SELECT SCOPE_IDENTITY()");
            // UpdateFeature writes the normal and masked feature columns, which read back
            // concatenated as F50M50.
            EmployeeBll.Instance.UpdateFeature(empId, "F50", "M50");
            Equal("F50M50", string.Concat(Sql("SELECT FaceFeature, MaskFaceFeature FROM Employee WHERE EmpID=@empId", new { empId }).Rows[0].ItemArray));
        }

        /// <summary>
        /// Polls every 100 ms until the condition holds or ms milliseconds pass, then checks once
        /// more after the deadline. With the default 10000, that is about a hundred tries plus the
        /// final one.
        /// </summary>
        static bool Until(Func<bool> ok, int ms = 10000)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(100)) if (ok()) return true;
            return ok();
        }

        /// <summary>The host's part: FTP server, UDP socket, and the receive/resolve loops.</summary>
        sealed class Host : IDisposable
        {
            /// <summary>
            /// Temporary root holding the ftp and photos folders for this host.
            /// </summary>
            public readonly string Root = Directory.CreateTempSubdirectory("j46").FullName;
            /// <summary>
            /// The socket the face calls use to send UDP commands, and the one the receive loop
            /// reads replies from.
            /// </summary>
            public readonly Socket Udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            public FTP Ftp;
            readonly Process _ftpd;
            /// <summary>
            /// Marked volatile so the two background loops see the stop request set by Dispose.
            /// </summary>
            volatile bool _stop;

            public Host()
            {
                int port = FreePort();
                string ftpRoot = Path.Combine(Root, "ftp"), photos = Path.Combine(Root, "photos") + "/";
                Directory.CreateDirectory(ftpRoot); Directory.CreateDirectory(photos);
                // Starts a Python FTP server with write access, rooted at the ftp folder, with
                // fixed test credentials. Output is redirected so it does not mix with the test
                // output.
                _ftpd = Process.Start(new ProcessStartInfo("/usr/bin/python3", new[] { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", port.ToString(), "-w", "-d", ftpRoot, "-u", "ftpuser", "-P", "ftppass" }) { RedirectStandardError = true, RedirectStandardOutput = true });
                // Waits up to 10 seconds until the FTP port accepts TCP connections, so the FTP
                // client is not created before the server listens.
                True(Until(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; } }));
                Ftp = new FTP("127.0.0.1", port, "ftpuser", "ftppass");
                // The photo temp path ends with a slash and is passed through appSettings.
                Setting("PhotoTempPath", photos);
                Udp.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                // Limits each blocking receive to 200 ms, so a receive cannot keep the loop from
                // seeing _stop for long.
                Udp.ReceiveTimeout = 200;
                // One loop receives UDP messages from terminals and the other resolves them. The
                // face push and delete calls rely on both for replies.
                new Thread(() => { while (!_stop) FaceTaskBll.ReceiveFaceSocketMsg(Udp); }) { IsBackground = true }.Start();
                new Thread(() => { while (!_stop) FaceTaskBll.ResoveFaceMsg(); }) { IsBackground = true }.Start();
            }

            public string FtpRoot { get { return Path.Combine(Root, "ftp"); } }

            public void Dispose()
            {
                // The 300 ms wait is longer than the receive timeout, giving both loops time to
                // stop before the socket closes.
                _stop = true;
                Thread.Sleep(300);
                Udp.Dispose();
                // Kill throws InvalidOperationException when the process has already exited, and
                // that case is ignored.
                try { _ftpd.Kill(); _ftpd.WaitForExit(); } catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// The same minimal JPEG bytes as Jpeg, stored in Employee.Photo.
        /// </summary>
        static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

        /// <summary>
        /// Inserts an employee, optionally with a photo, and grants the detail rights group
        /// doorGroupD. Returns the new EmpID.
        /// </summary>
        static int AddEmp(string no, string name, string card, byte[] photo, int doorGroupD)
        {
            int id = Int("INSERT INTO Employee(EmpNo,EmpName,CardID,Photo) VALUES(@no,@name,@card,@photo); SELECT SCOPE_IDENTITY()", new { no, name, card, photo });
            Exec("INSERT INTO EmpCompetenceList(EmployeeID,CompetenceGroupDID) VALUES(@id,@doorGroupD)", new { id, doorGroupD });
            return id;
        }

        /// <summary>
        /// Registers a terminal and binds it to a door of a controller through DoorList.FaceIP. It
        /// also puts that door into rights group group, so employees holding a detail group under
        /// it reach this terminal.
        /// </summary>
        static void AddTerminal(string ip, string type, string pwd, int hqId, int device, int door, int group)
        {
            FaceDeviceBll.Add(new FaceDevListModel { DevIP = ip, DevName = "J46-" + type, DevType = type, CommunicatePwd = pwd, HQDevId = hqId });
            Exec("INSERT INTO DoorList(DeviceID,DoorNo,DoorName,FaceIP) VALUES(@device,@door,'J46门',@ip); INSERT INTO CompetenceList(CompetenceGroupID,DeviceID,ValidDoorNo) VALUES(@group,@device,@door)", new { device, door, ip, group });
        }

        /// <summary>
        /// Pushes faces from one rights group to Android, Linux and HQ terminals. Then checks task
        /// and result rows, UDP monitor commands, the timeout path for a silent terminal, and
        /// removal by batch, by address and by employee.
        /// </summary>
        [Fact]
        public void Job46_47_push_and_remove_faces_on_android_linux_and_hq_terminals()
        {
            int hqPort = FreePort();
            string hqIp = "127.0.0.1:" + hqPort;
            using (var host = new Host())
            using (var ad = new AndroidFaceStub("127.0.0.1", host.FtpRoot))
            using (var linux = new LinuxFaceStub("127.0.0.2"))
            using (var hq = new HQFaceStub("127.0.0.1", hqPort, "admin", 46))
            {
                ad.Start(); linux.Start(); hq.Start();
                // Three terminals sit on doors 1 to 3 of controller 4600, all in rights group
                // 4600.
                AddTerminal("127.0.0.1", "AD", "", 0, 4600, 1, 4600);
                AddTerminal("127.0.0.2", "FaceL", "12345678", 0, 4600, 2, 4600);
                AddTerminal(hqIp, "HQFace", "admin", 46, 4600, 3, 4600);
                // Detail group 4601 ties group 4600 to controller 4600, and every employee below
                // receives it.
                Exec("INSERT INTO CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) VALUES(4601,4600,4600)");
                var emps = new List<EmployeeModel>
                {
                    new EmployeeModel { EmpID = AddEmp("J46A", "J46甲", "4601", Photo, 4601), EmpName = "J46甲", CardID = "4601" },
                    new EmployeeModel { EmpID = AddEmp("J46B", "J46乙", "4602", Photo, 4601), EmpName = "J46乙", CardID = "4602" },
                    new EmployeeModel { EmpID = AddEmp("J46C", "J46丙", "4603", null, 4601), EmpName = "J46丙", CardID = "4603" },
                };
                // The third employee has no photo, and only the first two reach any terminal.
                var ids = emps.Select(e => e.EmpID.ToString()).ToArray();

                // Linux and HQ results are checked straight away. The Android terminal picks up
                // its users through a UDP command and an FTP sheet, so it is polled.
                FaceTaskBll.DownLoadFaceBatch(emps, host.Udp, host.Ftp);
                Equal(ids.Take(2), linux.People.Keys.OrderBy(int.Parse));
                Equal(ids.Take(2), hq.Persons.Keys.OrderBy(int.Parse));
                Equal("46", hq.Persons[ids[0]]["DeviceID"].ToString());
                True(Until(() => ad.Users.Count == 2));
                Equal(ids.Take(2), ad.Users.Keys.OrderBy(int.Parse));
                Equal("J46甲", ad.Users[ids[0]].Name);

                var tasks = Sql("SELECT TaskID,TaskCommand,FaceIP,MsgID,TaskStatus,TaskResult FROM QuameNex_FaceTask WHERE FaceIP IN ('127.0.0.1','127.0.0.2',@hqIp) ORDER BY TaskID", new { hqIp }).Rows.Cast<DataRow>().ToList();
                // Three task rows are expected, compared after sorting the command names by
                // length.
                Equal(new[] { "HQ_AddEmp", "Linux_AddEmp", "import_employee" }, tasks.Select(r => (string)r["TaskCommand"]).OrderBy(c => c.Length));
                var import = tasks.Single(r => (string)r["TaskCommand"] == "import_employee");
                // The import task reuses its TaskID as its MsgID.
                Equal(import["TaskID"], import["MsgID"]);
                Func<DataTable> rec = () => Sql("SELECT EmpID,IsSuccess FROM QuameNex_FaceRecMsg WHERE TaskID=@id AND EmpID>0 ORDER BY EmpID", new { id = import["TaskID"] });
                // Waits until both results are recorded and the task ID has left _batchFaceMsgID.
                // Once the batch is complete, the task status is 1 and both results are
                // successful.
                True(Until(() => rec().Rows.Count == 2 && !FaceTaskBll._batchFaceMsgID.ContainsKey(Convert.ToInt32(import["TaskID"]))));
                Equal(1, Int("SELECT TaskStatus FROM QuameNex_FaceTask WHERE TaskID=@id", new { id = import["TaskID"] }));
                Equal(ids.Take(2).Select(i => i + "True"), rec().Rows.Cast<DataRow>().Select(r => r["EmpID"] + "" + r["IsSuccess"]));
                // Two employees times two synchronous terminals gives four successful result rows.
                Equal(4, Int("SELECT COUNT(1) FROM QuameNex_FaceRecMsg M JOIN QuameNex_FaceTask T ON T.TaskID=M.TaskID WHERE T.TaskCommand IN ('Linux_AddEmp','HQ_AddEmp') AND M.IsSuccess=1 AND T.FaceIP IN ('127.0.0.2',@hqIp)", new { hqIp }));

                var monitor = new System.Collections.Concurrent.BlockingCollection<string>();
                int captures = 0;
                FaceTaskBll.Delegate_RcvMsg_Monitor onMsg = (m, ip) => monitor.Add(ip + m);
                FaceTaskBll.Delegate_FaceCapture onCap = () => Interlocked.Increment(ref captures);
                FaceTaskBll.Event_RcvMsg_Monitor += onMsg; FaceTaskBll.Event_FaceCapture += onCap;
                try
                {
                    // Each command reply arrives through the monitor event as the address followed
                    // by the message, so the checks look for authenticate_log, then the address
                    // prefix and the temperature 36.5.
                    FaceTaskBll.SendAuthenticateCmd(host.Udp, 88, "127.0.0.1");
                    True(monitor.TryTake(out string m, 5000));
                    Contains("authenticate_log", m);
                    FaceTaskBll.SendTemperatureCmd(host.Udp, ids[0], "77", "127.0.0.1", "4601");
                    True(monitor.TryTake(out m, 5000));
                    StartsWith("127.0.0.1", m); Contains("36.5", m);
                    // The capture has to raise one capture event and leave the card-named image
                    // under Capture in the FTP root.
                    FaceTaskBll.SendCaptureCmd(host.Udp, "J46甲", "4601", "127.0.0.1");
                    True(Until(() => captures == 1));
                    True(File.Exists(Path.Combine(host.FtpRoot, "Capture", "4601.jpg")));
                }
                finally { FaceTaskBll.Event_RcvMsg_Monitor -= onMsg; FaceTaskBll.Event_FaceCapture -= onCap; }

                // A second Android terminal with no stub behind it never replies.
                AddTerminal("127.0.0.3", "AD", "", 0, 4610, 1, 4610);
                Exec("INSERT INTO CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) VALUES(4611,4610,4610)");
                var mute = new EmployeeModel { EmpID = AddEmp("J46D", "J46丁", "4604", Photo, 4611), EmpName = "J46丁", CardID = "4604" };
                FaceTaskBll.DownLoadFaceBatch(new List<EmployeeModel> { mute }, host.Udp, host.Ftp);
                int muteTask = Int("SELECT TaskID FROM QuameNex_FaceTask WHERE FaceIP='127.0.0.3'");
                // RecordOutTimeResult writes 等待回复超时 into the task and a matching failed row for
                // the employee.
                FaceTaskBll.RecordOutTimeResult(muteTask);
                Equal("等待回复超时", Sql("SELECT TaskResult FROM QuameNex_FaceTask WHERE TaskID=@muteTask", new { muteTask }).Rows[0][0]);
                Equal(mute.EmpID.ToString(), Sql("SELECT EmpID FROM QuameNex_FaceRecMsg WHERE TaskID=@muteTask AND ErrorMessage='等待回复超时'", new { muteTask }).Rows[0][0].ToString());

                // A batch delete of the first employee clears them from all three terminals and
                // leaves the second.
                FaceTaskBll.DeleteFaceBatch(emps.Take(1).ToList(), host.Udp, host.Ftp);
                Equal(new[] { ids[1] }, linux.People.Keys);
                Equal(new[] { ids[1] }, hq.Persons.Keys);
                True(Until(() => ad.Users.Count == 1));
                // Deleting by the Android address alone removes only that terminal's user. The
                // delete_user_info task for that employee reaches status 1.
                FaceTaskBll.DeleteFace("127.0.0.1", emps[1], host.Udp, false);
                True(Until(() => ad.Users.Count == 0));
                True(Until(() => Sql("SELECT TaskStatus FROM QuameNex_FaceTask WHERE TaskCommand='delete_user_info' AND EmpName='J46乙'").Rows[0][0].Equals(1)));
                hq.Persons.Clear();
                // Pushing the second employee by this address puts them on HQ again and adds a
                // second Linux upload task, while the Android terminal stays empty.
                FaceTaskBll.DownLoadFaceBatchByEmpId("127.0.0.1", emps[1].EmpID, host.Udp, host.Ftp);
                Equal("46", hq.Persons[ids[1]]["DeviceID"].ToString());
                Equal(2, Int("SELECT COUNT(1) FROM QuameNex_FaceTask WHERE TaskCommand='Linux_AddEmp' AND FaceIP='127.0.0.2'"));
                Empty(ad.Users);
            }
        }

        /// <summary>
        /// Checks that pushes and deletes follow each employee's own rights: two Android terminals
        /// on separate groups, one Linux terminal, finger columns, a right on a terminal-less
        /// controller, permission-ignoring pushes, and card-2 user IDs.
        /// </summary>
        [Fact]
        public void Job46_faces_reach_and_leave_only_the_terminals_their_rights_name()
        {
            using (var host = new Host())
            using (var ad = new AndroidFaceStub("127.0.0.6", host.FtpRoot))
            using (var ad2 = new AndroidFaceStub("127.0.0.7", host.FtpRoot))
            using (var linux = new LinuxFaceStub("127.0.0.8"))
            {
                ad.Start(); ad2.Start(); linux.Start();
                AddTerminal("127.0.0.6", "AD", "", 0, 4640, 1, 4640);
                AddTerminal("127.0.0.8", "FaceL", "12345678", 0, 4640, 2, 4640);
                AddTerminal("127.0.0.7", "AD", "", 0, 4650, 1, 4650);
                Exec("INSERT INTO CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) VALUES(4641,4640,4640); INSERT INTO CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) VALUES(4651,4650,4650)");
                // door 2 of a controller with no terminal: the same door number as the Linux terminal's
                Exec("INSERT INTO CompetenceList(CompetenceGroupID,DeviceID,ValidDoorNo) VALUES(4660,4660,2); INSERT INTO CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) VALUES(4661,4660,4660)");
                var a = new EmployeeModel { EmpID = AddEmp("J46H", "J46庚", "4661", Photo, 4641), EmpName = "J46庚", CardID = "4661" };
                var b = new EmployeeModel { EmpID = AddEmp("J46I", "J46辛", "4662", Photo, 4651), EmpName = "J46辛", CardID = "4662" };
                string ida = a.EmpID.ToString(), idb = b.EmpID.ToString();

                // the duress finger goes only to the duress column, the next finger is the normal one
                Exec("INSERT INTO QuameNex_FingerInfo_ZhiAn(EmpID,LeftCode1,Left1IsForce,LeftCode2,Left2IsForce) VALUES(@id,'0A1B',1,'0C0D',0)", new { id = a.EmpID });
                // An empty address pushes each employee to the terminals of their own group, so a
                // reaches one Android terminal and b the other.
                FaceTaskBll.DownLoadFaceBatchByEmpId("", a.EmpID, host.Udp, host.Ftp);
                FaceTaskBll.DownLoadFaceBatchByEmpId("", b.EmpID, host.Udp, host.Ftp);
                True(Until(() => ad.Users.ContainsKey(ida) && ad2.Users.ContainsKey(idb)));
                // The normal finger 0C0D becomes bytes 0C 0D, which encode as DA0= in base64, and
                // the duress finger 0A1B is not used.
                Equal("DA0=", ad.Users[ida].Finger);

                // a right on another controller's door 2 removes nothing from the Linux terminal
                int ec = Int("INSERT INTO EmpCompetenceList(EmployeeID,CompetenceGroupDID) VALUES(@id,4661); SELECT SCOPE_IDENTITY()", new { id = a.EmpID });
                FaceTaskBll.DeleteFaceByEmpCompetence(ec.ToString(), host.Udp, host.Ftp);
                Contains(ida, linux.People.Keys);
                int c = AddEmp("J46J", "J46壬", "4663", Photo, 4661);
                FaceTaskBll.DeleteFaceBatch(new List<EmployeeModel> { new EmployeeModel { EmpID = c, EmpName = "J46壬", CardID = "4663" } }, host.Udp, host.Ftp);
                // An employee whose only right is on the terminal-less controller creates no task
                // rows at all when deleted.
                Equal(0, Int("SELECT COUNT(1) FROM QuameNex_FaceTask WHERE TaskContents=@c", new { c = c.ToString() }));

                // two AD terminals in one batch delete each read their own sheet
                FaceTaskBll.DeleteFaceBatch(new List<EmployeeModel> { a, b }, host.Udp, host.Ftp);
                True(Until(() => !ad.Users.ContainsKey(ida) && !ad2.Users.ContainsKey(idb)));

                // ignoring rights, a Linux terminal still gets the Linux upload
                FaceTaskBll.DownLoadPublicFaceIgnorePerm("4640", host.Udp, host.Ftp, idb);
                Contains(idb, linux.People.Keys);

                // card 2 as the terminal's user id: deletes by card and by public right find the user
                Exec("INSERT INTO Options(f_option,f_Value) VALUES('Card2AsEmpNo','1'); UPDATE Employee SET CardID2='4667' WHERE EmpID=@id; UPDATE EmpCompetenceList SET CardNo='J46卡' WHERE EmployeeID=@id", new { id = a.EmpID });
                try
                {
                    FaceTaskBll.DownLoadFaceBatchByEmpId("", a.EmpID, host.Udp, host.Ftp);
                    // After the push, both the Android and Linux terminals hold the user as 4667
                    // instead of the EmpID.
                    True(Until(() => ad.Users.ContainsKey("4667")));
                    Contains("4667", linux.People.Keys);
                    int g = Int("INSERT INTO CompetenceListAuthorityGroup(Name) VALUES('J46公共'); SELECT SCOPE_IDENTITY()");
                    Exec("INSERT INTO CompetenceListAuthority(ObjectID,DeviceID,ValidDoorNo) VALUES(@g,4640,2)", new { g });
                    int ce = Int("INSERT INTO CompetenceListAuthorityEmployee(EmployeeId,CardNo) VALUES(@id,'J46卡'); SELECT SCOPE_IDENTITY()", new { id = a.EmpID });
                    Exec("INSERT INTO CompetenceListAuthorityRight(Id,EmployeeRightId,CompetenceListAuthorityGroupId) VALUES('J46R',@ce,@g)", new { ce, g });
                    // A public right on the Linux terminal's door removes the card-2 user from it.
                    // The card-based delete then clears the Android terminal.
                    FaceTaskBll.DeleteFaceByEmpPublicCompetence(ce.ToString(), host.Udp, host.Ftp);
                    DoesNotContain("4667", linux.People.Keys);
                    FaceTaskBll.DeleteDevCompetenceFaceByEmpID("J46卡", host.Udp);
                    True(Until(() => !ad.Users.ContainsKey("4667")));
                }
                finally { Exec("DELETE FROM Options WHERE f_option='Card2AsEmpNo'"); }
            }
        }

        /// <summary>
        /// Covers the Linux delete-task table (add, update with an error text, remove) and the
        /// lookup of a public group name by card.
        /// </summary>
        [Fact]
        public void Job47_linux_delete_tasks_and_public_group_name()
        {
            var t = new QuameNex.Model.Face.LinuxFaceDeleteTaskModel { FaceIP = "127.0.0.47", EmpID = 4701 };
            // DeleteTask_Add writes the generated ID back into t.Id.
            FaceTaskBll.DeleteTask_Add(t);
            True(t.Id > 0);
            // The error text ends in an apostrophe and is stored exactly as given. Passing t as
            // the parameter object supplies @Id.
            FaceTaskBll.DeleteTask_Update(t.Id, "无效秘钥'");
            Equal("无效秘钥'", Sql("SELECT LastError FROM LinuxFaceDeleteTask WHERE Id=@Id", t).Rows[0][0]);
            FaceTaskBll.DeleteTask_Remove(t.Id);
            Equal(0, Sql("SELECT * FROM LinuxFaceDeleteTask WHERE Id=@Id", t).Rows.Count);

            int emp = AddEmp("J47", "J47", "", null, 0);
            int g = Int("INSERT INTO CompetenceListAuthorityGroup(Name) VALUES('J47公共组'); SELECT SCOPE_IDENTITY()");
            int ce = Int("INSERT INTO CompetenceListAuthorityEmployee(EmployeeId,CardNo) VALUES(@emp,'J47CARD'); SELECT SCOPE_IDENTITY()", new { emp });
            Exec("INSERT INTO CompetenceListAuthorityRight(Id,EmployeeRightId,CompetenceListAuthorityGroupId) VALUES('J47R',@ce,@g)", new { ce, g });
            Equal("J47公共组", FaceTaskBll.GetPublicGroupNameByCardID("J47CARD"));
            // An unknown card gives an empty string instead of null, even with an apostrophe in
            // the card number.
            Equal("", FaceTaskBll.GetPublicGroupNameByCardID("J47'none"));
        }
    }
}
