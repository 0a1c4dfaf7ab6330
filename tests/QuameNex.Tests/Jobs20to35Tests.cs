/*
 * Exercises areas, e-map trees, controllers, doors, time intervals, interlock, event linkage,
 * anti-passback, blacklist, arming, remote door control, maintenance, firmware upgrade, full
 * downloads and path rules. Most device operations here only queue `DeviceTask` rows. `Tasks`
 * reads those rows back oldest first as "command|contents", and many assertions compare the exact
 * JSON. `Roles` builds a three-level role chain so the tests can check that grants are found by
 * climbing from the user's role. `Device` creates controllers in an area that is created once and
 * cached in a static field. Several tests set `Model.LoginUtil._user` because the operations
 * filter or stamp rows by the current user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Model;
using QuameNex.Bll.Access684;
using QuameNex.Common;
using QuameNex.Common.Data;
using Xunit;
using BlackListModel = QuameNex.Model.Access684.BlackListModel;
using TimeIntervalModel = QuameNex.Model.Access684.TimeIntervalModel;

namespace QuameNex.Tests
{
    public class Jobs20to35Tests
    {
        public Jobs20to35Tests() { TestDb.Start(); }

        /// <summary>
        /// Parameters come from an anonymous object whose property names match the `@` names in the
        /// SQL.
        /// </summary>
        static DataTable Q(string sql, object p = null) { return DataBaseCom._db.ExecuteDataTable(sql, p); }
        static int Id(string sql, object p = null) { return Convert.ToInt32(Q(sql, p).Rows[0][0]); }

        // roles G <- P <- C (RoleOperatorID points up); the user holds C; only P is granted anything
        static int[] Roles(string tag)
        {
            // G is the top role, with `RoleOperatorID` 0. P points to G and C points to P. The
            // user id is 91100 + c; for example, c = 40 gives 91140. The method returns {g, p, c,
            // user id}, and the tests grant only `r[1]`.
            int g = Id("insert into Sys_Roles(RoleName,RoleOperatorID) values(@n,0); select @@IDENTITY", new { n = tag + "G" });
            int p = Id("insert into Sys_Roles(RoleName,RoleOperatorID) values(@n,@o); select @@IDENTITY", new { n = tag + "P", o = g });
            int c = Id("insert into Sys_Roles(RoleName,RoleOperatorID) values(@n,@o); select @@IDENTITY", new { n = tag + "C", o = p });
            int u = Id("insert into Sys_UserRoles(UserID,RoleID) values(@u,@c); select @@IDENTITY", new { u = 91100 + c, c });
            return new[] { g, p, c, 91100 + c };
        }

        /// <summary>
        /// Static, so it stays set across xUnit instances. The default device area is created only
        /// the first time a device is added without an area.
        /// </summary>
        static int _area;
        static int Device(string sn, int doorType = 1, int area = 0)
        {
            // `Single` throws if the database holds zero or several areas named "J11设备区".
            if (area == 0 && _area == 0) { AreaListBll.Instance.Add(new AreaListModel { AreaName = "J11设备区" }); _area = AreaListBll.Instance.GetAll().Single(x => x.AreaName == "J11设备区").AreaID; }
            if (area == 0) area = _area;
            string r = DeviceListBll.Instance.AddDevice(new DeviceListModel { DeviceName = sn, DeviceSerialNumber = sn, DoorType = doorType, AreaID = area });
            Assert.Contains("\"Success\":true", r);
            // Reads the device back by serial number to get the `DeviceID` assigned by the
            // database.
            return DeviceListBll.Instance.GetBySn(sn).DeviceID;
        }

        // the DeviceTask rows queued for a device, oldest first, as "TaskCommand|TaskContents"
        static string[] Tasks(int dev) { return Q("select TaskCommand,TaskContents from DeviceTask where DeviceID=@dev order by TaskID", new { dev }).Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1]).ToArray(); }

        /// <summary>
        /// Checks area name clashes, and that a parent area holding a device blocks adding a child
        /// under it. A device or a child area blocks deletion, through both the int and the string
        /// overload. A parent and child deleted together succeed. The role-limited area trees and
        /// the IP-labelled tree are also checked.
        /// </summary>
        [Fact]
        public void Job20_areas_and_role_limited_trees()
        {
            var bll = AreaListBll.Instance;
            bll.Add(new AreaListModel { AreaName = "J11区A", ServerLocalIp = "10.0.0.1" });
            int a = bll.GetAll().Single(x => x.AreaName == "J11区A").AreaID;
            Assert.Contains("\"Success\":true", bll.AddAreaList(new AreaListModel { AreaName = "J11区B", AreaParentID = a, ServerLocalIp = "10.0.0.2" }, null));
            bll.Add(new AreaListModel { AreaName = "J11区Z", ServerLocalIp = "10.0.0.3" });
            int b = bll.GetAll().Single(x => x.AreaName == "J11区B").AreaID;
            Assert.Contains("区域名称已存在", bll.AddAreaList(new AreaListModel { AreaName = "J11区B" }, null));
            Device("J11AREA01", 1, b);
            Assert.Contains("上级区域已绑定设备", bll.AddAreaList(new AreaListModel { AreaName = "J11区C", AreaParentID = b }, null));
            Assert.Contains("区域下已绑定设备", bll.DeleteAreaList(b));
            Assert.Contains("有下级区域数据", bll.DeleteAreaList(a));
            Assert.Contains("有下级区域数据", bll.DeleteAreaList(a.ToString()));
            Assert.Contains("区域下已绑定设备", bll.DeleteAreaList(b.ToString()));
            // a name clash of the new area rolls back the area that took the parent's devices
            Assert.Contains("\"Success\":false", bll.AddAreaList(new AreaListModel { AreaName = "J11区Z", AreaParentID = b }, "J11区B2"));
            Assert.False(bll.HasAreaByName("J11区B2"));
            // The second argument excludes an id. Checking A's name while excluding A itself
            // therefore finds nothing.
            Assert.True(bll.HasAreaByName("J11区A") && !bll.HasAreaByName("J11区A", a));
            bll.Add(new AreaListModel { AreaName = "J11区P" });
            int p = bll.GetAll().Single(x => x.AreaName == "J11区P").AreaID;
            bll.Add(new AreaListModel { AreaName = "J11区Q", AreaParentID = p });
            int q = bll.GetAll().Single(x => x.AreaName == "J11区Q").AreaID;
            // Deleting P and Q in one comma list succeeds, even though a lone parent with a child
            // is refused.
            Assert.Contains("DeleteSuccess", bll.DeleteAreaList(p + "," + q));
            Assert.False(bll.HasAreaByName("J11区P") || bll.HasAreaByName("J11区Q"));

            var r = Roles("J11AR");
            // Only P is granted area A. The user holds C, so the tree must reach A by climbing
            // from C to P.
            Q("insert into Sys_Roles_Area(RoleID,AreaID) values(@p,@a)", new { p = r[1], a });
            Model.LoginUtil._user = new Model.User { KeyId = r[3] };
            string tree = bll.GetAreaTreeData(false);
            Assert.Contains("J11区A", tree);
            Assert.DoesNotContain("J11区Z", tree);
            // The tree call is expected to set the static user's `UserOperatorID` to the granted
            // role P.
            Assert.Equal(r[1], Model.LoginUtil._user.UserOperatorID);
            string ipTree = bll.GetAreaTreeDataToIp(false);
            // In the IP tree each node is labelled "name(ip)".
            Assert.Contains("J11区A(10.0.0.1)", ipTree);
            Assert.DoesNotContain("J11区Z", ipTree);
            // An admin user asking for the full tree (`true`) sees areas no role grants, such as
            // J11区Z.
            Model.LoginUtil._user = new Model.User { KeyId = 1, IsAdmin = true };
            Assert.Contains("J11区Z", bll.GetAreaTreeData(true));
        }

        /// <summary>
        /// The e-map grant sits on P and the user holds C, with `LoginUtil.roleID` set to C. The
        /// limited tree must set the flag to 1, list J11图1 and leave out J11图3. For admin the full
        /// tree sets the flag to 0, lists all maps, and must list J11图1 before its child J11图2.
        /// </summary>
        [Fact]
        public void Job21_emap_tree_climbs_to_the_granted_role()
        {
            int m1 = Id("insert into EmapTreeCai(Mapno,Mapname,MapparentID) values(1,'J11图1',0); select @@IDENTITY");
            Q("insert into EmapTreeCai(Mapno,Mapname,MapparentID) values(2,'J11图2',@m1); insert into EmapTreeCai(Mapno,Mapname,MapparentID) values(3,'J11图3',0)", new { m1 });
            var r = Roles("J11MR");
            Q("insert into Sys_Roles_Map(RoleID,MapID) values(@p,@m1)", new { p = r[1], m1 });
            Model.LoginUtil._user = new Model.User { KeyId = r[3] };
            Model.LoginUtil.roleID = r[2];
            int flag = -1;
            string json = EmapTreeCaiBll.Instance.GetMapTreeData(r[3], false, ref flag);
            Assert.Equal(1, flag);
            Assert.Contains("J11图1", json);
            Assert.DoesNotContain("J11图3", json);
            Assert.Equal(r[1], Model.LoginUtil._user.UserOperatorID);
            Model.LoginUtil._user = new Model.User { KeyId = 1, IsAdmin = true };
            json = EmapTreeCaiBll.Instance.GetMapTreeData(1, true, ref flag);
            Assert.Equal(0, flag);
            Assert.Matches("J11图1.*J11图2", json);
            Assert.Contains("J11图3", json);
        }

        /// <summary>
        /// A door-type-9 controller gets four doors named after its serial number (门1进, 门1出, 门2进,
        /// 门2出) and eight interlock rows. Duplicate serial numbers are refused on add and on
        /// update. Copying parameters and then deleting the device is checked last.
        /// </summary>
        [Fact]
        public void Job22_controllers_add_update_copy_delete()
        {
            var bll = DeviceListBll.Instance;
            int d1 = Device("J11DEV01", 9);
            Assert.Equal(new[] { "J11DEV01门1进", "J11DEV01门1出", "J11DEV01门2进", "J11DEV01门2出" },
                Q("select DoorName from DoorList where DeviceID=@d1 order by DoorNo", new { d1 }).Rows.Cast<DataRow>().Select(x => (string)x[0]));
            Assert.Equal(8, Id("select count(*) from DoorMutualLock where DeviceID=@d1", new { d1 }));
            Assert.Contains("设备已存在", bll.AddDevice(new DeviceListModel { DeviceName = "x", DeviceSerialNumber = "J11DEV01" }));
            int d2 = Device("J11DEV02", 9), d3 = Device("J11DEV03", 0);

            var m = bll.GetById(d2); m.DeviceName = "J11新名";
            Assert.Contains("UpdateSuccess", bll.UpdateDevice(m));
            m.DeviceSerialNumber = "J11DEV01";
            Assert.Contains("设备已存在", bll.UpdateDevice(m));
            Assert.Equal("J11新名", bll.GetBySn("J11DEV02").DeviceName);
            var tree = Newtonsoft.Json.Linq.JArray.Parse(bll.GetDeviceTreegridData());
            Assert.Contains(tree, x => (int)x["id"] == d1);
            Assert.Contains(tree, x => (int)x["id"] == d2 && (string)x["text"] == "J11新名");

            Q("update DoorMutualLock set Door2=1 where DeviceID=@d1 and DoorNo=1; update DoorList set DriveTime=7 where DeviceID=@d1", new { d1 });
            int door1 = Id("select DoorID from DoorList where DeviceID=@d1 and DoorNo=2", new { d1 });
            Q("insert into DoorTimeZone(DoorID,WeekDay,TimeZoneStart,TimeZoneEnd,DoorOption) values(@door1,3,'08:00','18:00',1)", new { door1 });
            // Copying to d3 (door type 0) together with d2 is expected to return code 5020004.
            // Copying to d2 alone must carry over `DriveTime` 7 on all four doors, the interlock
            // flag and door 2's weekday-3 time zone.
            Assert.Contains("5020004", bll.CopyDevice(d1, d3 + "," + d2, "a,b"));
            Assert.Contains("CopySuccessfully", bll.CopyDevice(d1, d2.ToString(), "b"));
            Assert.Equal(4, Id("select count(*) from DoorList where DeviceID=@d2 and DriveTime=7", new { d2 }));
            Assert.Equal(1, Id("select count(*) from DoorMutualLock where DeviceID=@d2 and DoorNo=1 and Door2=1", new { d2 }));
            Assert.Equal("08:00", Q("select TimeZoneStart from DoorTimeZone z join DoorList d on d.DoorID=z.DoorID where d.DeviceID=@d2 and d.DoorNo=2 and z.WeekDay=3", new { d2 }).Rows[0][0]);

            int g = Id("insert into CompetenceListAuthorityGroup(Name,IsSingleDoor) values('J11单门',1); select @@IDENTITY");
            Q("insert into CompetenceListAuthority(ObjectID,DeviceID,ValidDoorNo) values(@g,@d2,1)", new { g, d2 });
            // Deleting d2 must also remove its doors, interlock rows, authority rows and the
            // single-door group that only used d2, so the sum of the four counts is 0.
            Assert.Contains("DeleteSuccess", bll.DeleteDevice(d2.ToString()));
            Assert.Null(bll.GetById(d2));
            Assert.Equal(0, Id("select (select count(*) from DoorList where DeviceID=@d2)+(select count(*) from DoorMutualLock where DeviceID=@d2)+(select count(*) from CompetenceListAuthority where DeviceID=@d2)+(select count(*) from CompetenceListAuthorityGroup where Id=@g)", new { d2, g }));
        }

        /// <summary>
        /// Covers batch and failed scanning-list deletes, updating a port's `InValidState` (an
        /// unknown port id fails), replacing the inner-device names, and updating lock status port
        /// addresses.
        /// </summary>
        [Fact]
        public void Job23_auxiliary_config()
        {
            var scan = DeviceScanningListBll.Instance;
            Assert.Equal(1, scan.Add(new DeviceScanningListModel { DeviceID = 91101 }));
            Assert.Equal(1, scan.Add(new DeviceScanningListModel { DeviceID = 91102 }));
            Assert.Contains("BatchDelSuccess", scan.Delete("91101,91102"));
            Assert.Contains("\"DeleteFailed\"", scan.Delete(0));

            Q("insert into DevicePortList(DeviceSerialNumber,PortNo,InValidState) values('J11PORT',1,0)");
            var port = new DevicePortListModel { DevicePortID = Id("select DevicePortID from DevicePortList where DeviceSerialNumber='J11PORT'"), InValidState = 1 };
            Assert.Contains("UpdateSuccess", DevicePortListBll.Instance.UpdateDevicePortList(port));
            Assert.Equal(1, Id("select InValidState from DevicePortList where DeviceSerialNumber='J11PORT'"));
            port.DevicePortID = -1;
            Assert.Contains("UpdateFailed", DevicePortListBll.Instance.UpdateDevicePortList(port));

            var inner = InnerDevBll.Instance;
            // The second `Update` replaces the whole name list. The apostrophe in "戊'" checks that
            // quotes are stored intact. `GetByIndex` with 3 returns "丙", the third name, so the
            // index starts at 1.
            inner.Update(new List<string> { "甲", "乙", "丙", "丁", "戊'" }, 91103);
            inner.Update(new List<string> { "一", "乙", "丙", "丁", "戊'" }, 91103);
            Assert.Equal(new[] { "一", "乙", "丙", "丁", "戊'" }, inner.GetNames(91103));
            Assert.Equal("丙", inner.GetByIndex(91103, 3).Name);

            Q("insert into LockStatusPort(DoorNo,PortAddr) values(91102,0); insert into LockStatusPort(DoorNo,PortAddr) values(91101,0)");
            var locks = QuameNex.Bll.LockStatusPortBll.Instance;
            locks.Update(new List<Model.LockStatusPort> { new Model.LockStatusPort { DoorNo = 91101, PortAddr = 5 }, new Model.LockStatusPort { DoorNo = 91102, PortAddr = 6 } });
            // 91102 was inserted before 91101, so the expected string requires `GetAll` to list
            // 91101 first.
            Assert.Equal("91101:5,91102:6", string.Join(",", locks.GetAll().Where(x => x.DoorNo > 91100).Select(x => x.DoorNo + ":" + x.PortAddr)));
        }

        /// <summary>
        /// A door-type-1 controller gets two doors named serial plus 门1 and 门2. The test checks
        /// that a duplicate door name or code is refused and that no-remote time ranges are
        /// validated. It then checks batch updates of door fields and time intervals, and time
        /// intervals saved per door with `CreateBy`.
        /// </summary>
        [Fact]
        public void Job24_door_parameters_and_time_intervals()
        {
            var bll = DoorListBll.Instance;
            int dev = Device("J11DOOR01", 1);
            Assert.Equal("J11DOOR01门1,J11DOOR01门2", string.Join(",", bll.GetByDeviceID(dev).Select(x => x.DoorName)));
            var doors = bll.GetWhere(" AND DeviceID=" + dev).OrderBy(x => x.DoorNo).ToList();
            doors[0].DoorName = "J11门甲"; doors[0].DoorCode = "J11C1";
            Assert.Contains("UpdateSuccess", bll.Update(doors[0]));
            Assert.Equal("J11门甲", bll.GetByDevSnAndDoorNo("J11DOOR01", "1").DoorName);
            doors[1].DoorName = "J11门甲";
            Assert.Contains("HasDReaderListBy", bll.Update(doors[1]));
            doors[1].DoorName = "J11门乙"; doors[1].DoorCode = "J11C1";
            Assert.Contains("HasDoorCodeListBy", bll.Update(doors[1]));
            doors[1].DoorCode = "J11C2"; doors[1].EnablenoRemote = true;
            doors[1].NoRemoteTime1 = "08:00-09:00"; doors[1].NoRemoteTime2 = "08:00-09:00"; doors[1].NoRemoteTime3 = doors[1].NoRemoteTime4 = "";
            // Two identical no-remote ranges (08:00-09:00 twice) give code 5020001.
            Assert.Contains("5020001", bll.Update(doors[1]));
            doors[1].NoRemoteTime2 = "08:30-10:00";
            // Overlapping ranges (08:00-09:00 and 08:30-10:00) give code 5020003.
            Assert.Contains("5020003", bll.Update(doors[1]));

            var ti = new List<TimeIntervalModel> {
                new TimeIntervalModel { Category = 1, SortOrder = 1, TimeStart = "08:00", TimeEnd = "12:00", CreateDate = DateTime.Now },
                new TimeIntervalModel { Category = 1, SortOrder = 2, TimeStart = "13:00", TimeEnd = "18:00", CreateDate = DateTime.Now } };
            string ids = doors[0].DoorID + "," + doors[1].DoorID;
            // The second argument is a SET fragment applied to every listed door.
            bll.Update(ids, "DriveTime=9", ti);
            ti[0].TimeStart = "07:30";
            // An empty fragment leaves `DriveTime` 9 in place. The intervals are replaced, not
            // appended, so each door keeps two rows and its first start is now 07:30.
            bll.Update(ids, "", ti);
            Assert.Equal(2, Id("select count(*) from DoorList where DeviceID=@dev and DriveTime=9", new { dev }));
            Assert.Equal("1:07:30,1:13:00,2:07:30,2:13:00", string.Join(",", Q("select DoorNo,TimeStart from TimeInterval where DeviceID=@dev order by DoorNo,SortOrder", new { dev }).Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1])));

            var tib = TimeIntervalBll.Instance;
            // `Save` stamps `CreateBy` with the current user's `KeyId`, here 7.
            Model.LoginUtil._user = new Model.User { KeyId = 7 };
            tib.Delete(dev, 2);
            tib.Save(doors[1].DoorID, new List<TimeIntervalModel> { new TimeIntervalModel { Category = 2, SortOrder = 1, TimeStart = "20:00", TimeEnd = "23:00" } });
            Assert.Equal(7, tib.GetList(dev, 2).Single().CreateBy);
            Assert.Equal(2, tib.GetListByDeviceId(dev, 1).Count());
            // Saving an empty list removes that door's category-2 intervals.
            tib.Save(doors[1].DoorID, new List<TimeIntervalModel>());
            Assert.Empty(tib.GetList(dev, 2));
        }

        /// <summary>
        /// Interlocking doors 1 and 3 queues a table in which reader 1 has Reader3 = 1 and reader 3
        /// has Reader1 = 1, so the pair is symmetric. After the interlock is deleted,
        /// `DoorInterlockBy` queues a table with no Reader3 = 1.
        /// </summary>
        [Fact]
        public void Job25_interlock_queues_the_lock_table()
        {
            int dev = Device("J11LOCK01", 2);
            Assert.Contains("门互锁设置成功", DoorMutualLockBll.Instance.AddDoorMutualLock(new DoorMutualLockModel { DeviceID = dev }, "1,3"));
            Assert.Contains("\"Success\":true", DeviceTaskBll.Instance.DoorInterlock(dev.ToString()));
            string t = Tasks(dev).Last();
            Assert.StartsWith("Interlock|{\"TabDoorMutualLock\":[", t);
            Assert.Contains("{\"ReaderID\":\"1\",\"Reader1\":\"0\",\"Reader2\":\"0\",\"Reader3\":\"1\",", t);
            Assert.Contains("{\"ReaderID\":\"3\",\"Reader1\":\"1\",\"Reader2\":\"0\",\"Reader3\":\"0\",", t);
            Assert.Contains("DeleteSuccess", DoorMutualLockBll.Instance.DeleteDoorMutualLock(dev));
            Assert.True(DeviceTaskBll.Instance.DoorInterlockBy(dev) > 0);
            Assert.DoesNotContain("\"Reader3\":\"1\"", Tasks(dev).Last());

            // a controller without interlock rows is queued without the previous controller's table
            int dev2 = Device("J11LOCK02", 2);
            DataBaseCom._db.ExecuteNonQuery("delete from DoorMutualLock where DeviceID=@dev2", new { dev2 });
            DeviceTaskBll.Instance.DoorInterlock(dev + "," + dev2);
            Assert.Equal("Interlock|", Tasks(dev2).Last());
        }

        [Fact]
        public void Job26_door_time_zones()
        {
            int dev = Device("J11TZ01", 1);
            var doors = DoorListBll.Instance.GetWhere(" AND DeviceID=" + dev).OrderBy(x => x.DoorNo).ToList();
            var bll = DoorTimeZoneBll.Instance;
            // Adds the zone to both doors for weekdays 1 and 2, which gives 2 × 2 = 4 rows.
            Assert.True(bll.AddDoorTimeZoneList(new DoorTimeZoneModel { TimeZoneStart = "08:00", TimeZoneEnd = "12:00", DoorOption = 1 }, doors, new List<int> { 1, 2 }, dev));
            Assert.Equal(4, Id("select count(*) from DoorTimeZone z join DoorList d on d.DoorID=z.DoorID where d.DeviceID=@dev", new { dev }));
            int tz = Id("select TimeZoneID from DoorTimeZone where DoorID=@d and WeekDay=1", new { d = doors[0].DoorID });
            string msg = "";
            // `DateTime.Parse` with a time only gives today at that time. The range 11:00-13:00
            // crosses the existing 08:00-12:00 zone.
            Assert.False(bll.CheckData(doors[0].DoorID, 1, 0, DateTime.Parse("11:00"), DateTime.Parse("13:00"), ref msg));
            Assert.Contains("时段交叉", msg);
            // A zero-length range, 13:00-13:00, is also refused.
            Assert.False(bll.CheckData(doors[0].DoorID, 1, 0, DateTime.Parse("13:00"), DateTime.Parse("13:00"), ref msg));
            Assert.Contains("UpdateSuccess", bll.UpdateDoorTimeZone(new DoorTimeZoneModel { TimeZoneID = tz, DoorID = doors[0].DoorID, WeekDay = 1, TimeZoneStart = "07:00", TimeZoneEnd = "12:00", DoorOption = 1 }));
            Assert.Contains("开始时间不能大于等于结束时间", bll.UpdateDoorTimeZone(new DoorTimeZoneModel { TimeZoneID = tz, DoorID = doors[0].DoorID, WeekDay = 1, TimeZoneStart = "13:00", TimeZoneEnd = "12:00" }));
            Assert.True(bll.DeleteDoorTimeZone(Id("select TimeZoneID from DoorTimeZone where DoorID=@d and WeekDay=2", new { d = doors[1].DoorID })));
            Assert.Contains("\"Success\":true", DeviceTaskBll.Instance.SetDoorTimeZone(dev.ToString()));
            string t = Tasks(dev).Last();
            Assert.StartsWith("SetDoorTimeZone|{\"TabDoorTimezoneCfg\":[", t);
            Assert.Contains("07:00", t);
            // One of the four zones was deleted, so the queued table holds three `ReaderID`
            // entries, one per remaining zone.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(t, "ReaderID").Count);
        }

        /// <summary>
        /// Port 3 of J11EV01 has input function 12, so lookups map 12 → 3 and 3 → 12, and an
        /// unknown function (99) gives 0. An identical linkage added twice reports that it exists,
        /// while changing `InputEvent` makes a distinct one. After one linkage is updated and
        /// deleted, a second delete fails and only the first linkage remains.
        /// </summary>
        [Fact]
        public void Job27_event_linkage()
        {
            int dev = Device("J11EV01", 1);
            Q("insert into DevicePortList(DeviceSerialNumber,PortNo,InFunctionID,InEnable) values('J11EV01',3,12,1)");
            var bll = DeviceEventLinkageBll.Instance;
            Assert.Equal(3, bll.GetDevicePortPortNo(dev, 12));
            Assert.Equal(12, bll.GetDevicePortInFunctionID(dev, 3));
            Assert.Equal(0, bll.GetDevicePortPortNo(dev, 99));
            Func<DeviceEventLinkageModel> mk = () => new DeviceEventLinkageModel { DeviceID = dev, DoorNo = 1, InputEvent = 5, InputAddr = 3, OutputEvent = 2, OutputAddr = 1, ExportTime = 10 };
            Assert.Contains("添加成功", bll.AddEventLinkage(mk()));
            Assert.Contains("事件联动已存在", bll.AddEventLinkage(mk()));
            var m = mk(); m.InputEvent = 6;
            Assert.Contains("添加成功", bll.AddEventLinkage(m));
            m.EventLinkageID = Id("select EventLinkageID from DeviceEventLinkage where DeviceID=@dev and InputEvent=6", new { dev });
            m.ExportTime = 20; m.InputEvent = 7;
            Assert.Contains("UpdateSuccess", bll.UpdateEventLinkage(m));
            Assert.Contains("\"Success\":true", DeviceTaskBll.Instance.SetEventLinkage(dev.ToString()));
            string t = Tasks(dev).Last();
            Assert.StartsWith("SetEventLinkage|{\"TabEventLinkage\":[", t);
            Assert.Contains("\"InputEvent\":\"7\"", t);
            Assert.Contains("DeleteSuccess", bll.DeleteEventLinkage(m.EventLinkageID));
            Assert.Contains("DeleteFailed", bll.DeleteEventLinkage(m.EventLinkageID));
            Assert.Equal(1, Id("select count(*) from DeviceEventLinkage where DeviceID=@dev", new { dev }));
        }

        /// <summary>
        /// `GroupID` -1 asks for a new group. Two readers of d1 in one group are expected to fail,
        /// while d1 reader 1 plus d2 reader 2 succeed. Each add or edit queues the table for each
        /// device, and d1 first gets an empty table. An `AntiPassArea` row on the group blocks
        /// deleting a member until it is removed.
        /// </summary>
        [Fact]
        public void Job28_anti_passback()
        {
            int d1 = Device("J11APB01", 1), d2 = Device("J11APB02", 1);
            Model.LoginUtil._user = new Model.User { KeyId = 5 };
            var bll = AntiPassbackBll.Instance;
            Func<int, int, string, AntiPassbackModel> row = (d, r, dir) => new AntiPassbackModel { GroupID = -1, DeviceID = d, ReaderID = r, Direction = dir };
            Assert.Contains("AddFailed", bll.Add(new List<AntiPassbackModel> { row(d1, 1, "1"), row(d1, 2, "1") }));
            Assert.Contains("AddSuccessfully", bll.Add(new List<AntiPassbackModel> { row(d1, 1, "1"), row(d2, 2, "2") }));
            int g = Id("select GroupID from AntiPassback where DeviceID=@d1", new { d1 });
            Assert.Equal(new[] { "AntiPassbackConfig|{\"TabAntiPassbackConfig\":[]}", "AntiPassbackConfig|{\"TabAntiPassbackConfig\":[{\"GroupID\":\"" + g + "\",\"ReaderID\":\"1\",\"Direction\":\"1\"}]}" }, Tasks(d1));
            // The edit moves the whole group onto d1, so d2's latest task is an empty table.
            Assert.Contains("EditSuccessfully", bll.Update(new List<AntiPassbackModel> { row(d1, 1, "2"), row(d1, 2, "1") }.Select(x => { x.GroupID = g; return x; }).ToList()));
            Assert.Equal("AntiPassbackConfig|{\"TabAntiPassbackConfig\":[]}", Tasks(d2).Last());
            Q("insert into AntiPassArea(GroupID,GroupLinkID,GroupLevel) values(@g,'J11L',1)", new { g });
            int id = Id("select ID from AntiPassback where DeviceID=@d1 and ReaderID=2", new { d1 });
            Assert.Contains("有下级区域数据", bll.Delete(id));
            Assert.True(DeviceTaskBll.Instance.SetAntiPassArea(d1 + "," + d2, "J11L") > 0);
            Assert.Equal("AntiPassArea|{\"TabAntiPassArea\":[{\"GroupID\":\"" + g + "\",\"GroupLinkID\":\"J11L\",\"GroupLevel\":\"1\"}]}", Tasks(d2).Last());
            Q("delete from AntiPassArea where GroupLinkID='J11L'; update DeviceList set DeviceIP='10.1.1.2' where DeviceID=@d2", new { d2 });
            Assert.Contains("DeleteSuccess", bll.Delete(id));
            Assert.Contains("\"ReaderID\":\"1\",\"Direction\":\"2\"}]}", Tasks(d1).Last());
            // The address table must list d2's IP, set just before to 10.1.1.2.
            Assert.True(DeviceTaskBll.Instance.SetAntiPassAddr(d1) > 0);
            Assert.StartsWith("AntiPassAddr|{\"TabAntiPassAddr\":[", Tasks(d1).Last());
            Assert.Contains("{\"DeviceIP\":\"10.1.1.2\"}", Tasks(d1).Last());
        }

        /// <summary>
        /// A `CardID` of only a comma contains no cards and fails. Cards sent to devices are
        /// converted with `FunTools.GenerateCardID`. d1 gets an empty table and then the list.
        /// Deleting through either business class requeues the device's table. Deleting an id a
        /// second time fails in both classes.
        /// </summary>
        [Fact]
        public void Job29_card_blacklist()
        {
            int d1 = Device("J11BL01", 1), d2 = Device("J11BL02", 1);
            Model.LoginUtil._user = new Model.User { KeyId = 5 };
            Assert.Contains("AddFailed", BlackListBll.Instance.Add(new BlackListModel { CardID = ",", ObjectId = d1.ToString() }));
            Assert.Contains("AddSuccessfully", BlackListBll.Instance.Add(new BlackListModel { CardID = "11001,11002", ObjectId = d1.ToString() }));
            Assert.Equal(new[] { "SetTabBlackList|{\"TabBlackList\":[]}", "SetTabBlackList|{\"TabBlackList\":[{\"CardID\":\"" + FunTools.GenerateCardID("11001") + "\"},{\"CardID\":\"" + FunTools.GenerateCardID("11002") + "\"}]}" }, Tasks(d1));
            Assert.Contains("AddSuccessfully", QuameNexBlackListBll.Instance.Add(new BlackListModel { CardID = "11003", ObjectId = d2.ToString() }));
            Assert.Contains(FunTools.GenerateCardID("11003"), Tasks(d2).Last());
            int bl = BlackListBll.Instance.GetAllList().Single(x => x.CardID == "11003").Id;
            Assert.Contains("DeleteSuccess", QuameNexBlackListBll.Instance.Delete(bl.ToString()));
            Assert.Equal("SetTabBlackList|{\"TabBlackList\":[]}", Tasks(d2).Last());
            Assert.Contains("DeleteFailed", QuameNexBlackListBll.Instance.Delete(bl.ToString()));
            Assert.Contains("DeleteFailed", BlackListBll.Instance.Delete(bl.ToString()));
            Assert.Contains("DeleteSuccess", BlackListBll.Instance.Delete(BlackListBll.Instance.GetAllList().Single(x => x.CardID == "11001").Id.ToString()));
            Assert.DoesNotContain(FunTools.GenerateCardID("11001"), Tasks(d1).Last());
            Assert.Contains("DeleteFailed", BlackListBll.Instance.Delete(","));
        }

        /// <summary>
        /// A `TimeInterval` with category 0 on door 2 feeds auto-arming, and category 1 on door 1
        /// feeds the arming hint. Auto-arming and bypass each queue an empty table first and then
        /// the data, while the hint queues one row. The alarm and beep commands send an
        /// empty-valued `TabCommand`.
        /// </summary>
        [Fact]
        public void Job30_arming_and_alarm_config()
        {
            int dev = Device("J11ARM01", 1);
            Q("insert into TimeInterval(DeviceID,DoorNo,Category,SortOrder,TimeStart,TimeEnd) values(@dev,2,0,1,'22:00','23:59'); insert into TimeInterval(DeviceID,DoorNo,Category,SortOrder,TimeStart,TimeEnd) values(@dev,1,1,1,'21:30','22:00');" +
              "insert into AlarmByPass(DeviceID,DoorID,EventType,ByPass) values(@dev,2,'A1',1)", new { dev });
            Assert.True(DeviceTaskDoorListBll.Instance.SetAutoArming(dev) > 0);
            Assert.True(DeviceTaskDoorListBll.Instance.SetArmingHint(dev, false) > 0);
            Assert.True(DeviceTaskBll.Instance.SetAlarmByPass(dev) > 0);
            DeviceTaskBll.Instance.HXTTSetAlarm(dev.ToString(), true);
            Assert.Contains("成功", DeviceTaskBll.Instance.ClearDamageBeep(dev.ToString()));
            Assert.Equal(new[] {
                "SetAutoArming|{\"TabAutoArming\":[]}", "SetAutoArming|{\"TabAutoArming\":[{\"DoorID\":2,\"TimeStart\":\"22:00\",\"TimeEnd\":\"23:59\"}]}",
                "SetArmingHint|{\"TabArmingHint\":[{\"DoorID\":1,\"TimeStart\":\"21:30\",\"TimeEnd\":\"22:00\"}]}",
                "SetAlarmByPass|{\"TabAlarmByPass\":[]}", "SetAlarmByPass|{\"TabAlarmByPass\":[{\"EventType\":\"A1\",\"DoorID\":2,\"ByPass\":1}]}",
                "SepcArmChangeHXTTAF|{\"TabCommand\":[{\"SepcArmChangeHXTTAF\":\"\"}]}", "ClearDamageBeep|{\"TabCommand\":[{\"ClearDamageBeep\":\"\"}]}" }, Tasks(dev));
            Assert.Equal("示例客户布防", Q("select TaskName from DeviceTask where DeviceID=@dev and TaskCommand='SepcArmChangeHXTTAF'", new { dev }).Rows[0][0]);
        }

        [Fact]
        public void Job32_remote_open_close_and_reasons()
        {
            int dev = Device("J11OPEN01", 1);
            Model.LoginUtil._user = new Model.User { KeyId = 3, UserName = "j11" };
            // Two door numbers queue one `DoorControl` task per door. 65535 is the duration value.
            // The message contains the door name followed by "远程开门".
            Assert.Contains("门A，远程开门", DeviceTaskBll.Instance.DoorControl(dev.ToString(), "1,2", 65535, "门A,门B"));
            // A duration of 5 is reported as "驱动时长5秒".
            Assert.Contains("驱动时长5秒", DeviceTaskBll.Instance.DoorControl(dev.ToString(), "2", 5, "门B"));
            Assert.Contains("门B，强制常开", DeviceTaskBll.Instance.ForceControl(dev.ToString(), "2", 1, "门B"));
            Assert.Equal(new[] { "DoorControl|{\"TabCommand\":[{\"DoorControl\":\"1,65535\"}]}", "DoorControl|{\"TabCommand\":[{\"DoorControl\":\"2,65535\"}]}",
                "DoorControl|{\"TabCommand\":[{\"DoorControl\":\"2,5\"}]}", "ForceControl|{\"TabCommand\":[{\"ForceControl\":\"2,1\"}]}" }, Tasks(dev));
            var reasons = OpenDoorReasonBll.Instance;
            // Saving the same reason twice for 91132 keeps one row. The reason saved for 91133
            // stays separate, and the apostrophe is kept.
            reasons.Save(91132, "送货");
            reasons.Save(91132, "送货");
            reasons.Save(91132, "检修'");
            reasons.Save(91133, "送货");
            Assert.Equal(new[] { "送货", "检修'" }, reasons.GetAll(91132).Select(x => x.Reason));
        }

        /// <summary>
        /// Each command queues its own task row. Calls given the wrong password return `IsLoginPwd`
        /// and add nothing, since the expected list has exactly twelve commands with one `Reset`
        /// and one `RestoreDevice`. d2 receives only the time read. `SDateTime` carries the current
        /// time as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        [Fact]
        public void Job33_maintenance_commands()
        {
            int d1 = Device("J11MNT01", 1), d2 = Device("J11MNT02", 1);
            string both = d1 + "," + d2;
            var t = DeviceTaskBll.Instance;
            // Device passwords are checked against `LoginUtil._user.PassWord`, here "pw".
            Model.LoginUtil._user = new Model.User { KeyId = 3, PassWord = "pw" };
            Assert.Contains("读取时间成功", t.ReaderTimes(both));
            Assert.Contains("设置时间成功", t.WriteTimes(d1.ToString()));
            Assert.Contains("读取版本成功", t.DeviceVersion(d1.ToString()));
            Assert.Contains("IsLoginPwd", t.DeviceReset(d1.ToString(), "bad"));
            Assert.Contains("ResetOk", t.DeviceReset(d1.ToString(), "pw"));
            Assert.Contains("IsLoginPwd", t.Initialize(d1.ToString(), "bad"));
            t.Initialize(d1.ToString(), "pw");
            Assert.Contains("Success", t.Clean485Reader(d1.ToString(), "pw", "{\"TabCommand\":[{\"Clean485Reader\":\"1\"}]}"));
            Assert.Contains("ResetPeripheralOk", t.ResetPeripheral(d1.ToString(), "pw", 3));
            t.ReadPortState(d1.ToString());
            t.ReadPermInfo(d1.ToString(), "123");
            Assert.Contains("ROffDataOk", t.SetOffData(d1.ToString()));
            Assert.True(t.SetSMSPermCtrl(d1, "1,2"));
            Assert.True(t.DownLoadUserInfo("127.0.0.1", d1.ToString(), "J11MNT01"));
            var rows = Tasks(d1);
            Assert.Equal("RDateTime|{\"TabCommand\":[{\"DateTime\":\"\"}]}", rows[0]);
            Assert.Equal("RDateTime", Tasks(d2).Single().Split('|')[0]);
            Assert.Matches("^SDateTime\\|\\{\"TabCommand\":\\[\\{\"DateTime\":\"\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d\"\\}\\]\\}$", rows[1]);
            Assert.Equal(new[] { "RDateTime", "SDateTime", "RVersion", "Reset", "RestoreDevice", "Clean485Reader", "ResetPeripheral", "ReadPortState", "ReadPermInfo", "ROffData", "SMSPermCtrl", "DoorControl" }, rows.Select(r => r.Split('|')[0]));
            Assert.Equal("ResetPeripheral|{\"TabCommand\":[{\"ResetPeripheralDevice\":\"3\"}]}", rows[6]);
            Assert.Equal("ROffData|{\"TabRecord\":[{\"Condition\":\"Upload=0\"}]}", rows[9]);
            Assert.Equal("DoorControl|{\"TabCommand\":[{\"downloadFileToBoard\":\"127.0.0.1,AccSysData.db,/mnt/data/\"}]}", rows[11]);
            int last = Id("select max(TaskID) from DeviceTask where DeviceID=@d1", new { d1 });
            // Deletes the newest task of d1. A nonexistent id (-5) reports `DeleteFailed`.
            Assert.Contains("DeleteSuccess", t.DeleteTask(last.ToString()));
            Assert.Contains("DeleteFailed", t.DeleteTask("-5"));
        }

        /// <summary>
        /// A wrong password or a file id of 0 is refused. Only the successful call queues a task,
        /// "Upgrade|" followed by the file id, so `Tasks` holds exactly one row. The file row is
        /// then deleted.
        /// </summary>
        [Fact]
        public void Job34_firmware_upgrade()
        {
            int dev = Device("J11UPG01", 1);
            int file = DeviceUpgradeFileBll.Instance.Add(new DeviceUpgradeFileModel { FileName = "j11fw.bin" });
            Assert.True(file > 0);
            Model.LoginUtil._user = new Model.User { KeyId = 3, PassWord = "pw" };
            Assert.Contains("IsLoginPwd", DeviceTaskBll.Instance.Upgrade(dev.ToString(), "x", file));
            Assert.Contains("未找到升级文件", DeviceTaskBll.Instance.Upgrade(dev.ToString(), "pw", 0));
            Assert.Contains("远程升级设置成功", DeviceTaskBll.Instance.Upgrade(dev.ToString(), "pw", file));
            Assert.Equal(new[] { "Upgrade|" + file }, Tasks(dev));
            Assert.Equal(1, DeviceUpgradeFileBll.Instance.Delete(file));
        }

        [Fact]
        public void Job35_full_parameter_and_permission_download()
        {
            int dev = Device("J11ALL01", 1);
            Model.LoginUtil._user = new Model.User { KeyId = 3, UserName = "j11" };
            // Port 2 with `InValidState` 1 should appear as "UserIn2ValidState":"1".
            Q("insert into DevicePortList(DeviceSerialNumber,PortNo,InValidState) values('J11ALL01',2,1)");
            int week = Id("insert into [Week](WeekCode,WeekName) values(911,'J11周'); select @@IDENTITY");
            // The permission row uses group D id 9111, group 9112 and door 2. Its three group
            // methods 1, 2, 3 are expected as "1-2-3", and the two remote-confirm flags as "0,0".
            Q("insert into WeekList(WeekID,WeekDay,StartTime,EndTime) values(@week,1,'08:00','17:00');" +
              "insert into CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) values(9111,9112,@dev);" +
              "insert into CompetenceList(CompetenceGroupID,Category,ValidDoorNo,VerifyMode,VerifyPasswd,WeekID,HolidayID,GroupID,GroupMethod1,GroupMethod2,GroupMethod3,RemoteConfirmSms,RemoteConfirmNetwork,RequestConfirm)" +
              " values(9112,0,2,1,0,@week,0,0,1,2,3,0,0,0)", new { week, dev });
            var t = DeviceTaskBll.Instance;
            Assert.Contains("设置成功", t.SetAllParameter(dev.ToString()));
            Assert.Contains("SetCompetenceOk", t.SetCompetenceList(dev.ToString()));
            t.SetEmpCompetenceAll(dev.ToString(), true);
            var rows = Tasks(dev);
            // Fifteen rows in order. The repeated `SetWeek`, `SetHoliday` and `SetCompetence`
            // names mean several calls queue the same tables.
            Assert.Equal(new[] { "SetClockMode", "SetDoor", "SetUserInValidState", "SetDoorTimeZone", "SetWeek", "SetHoliday", "SetEventLinkage", "Interlock",
                "SetCompetence", "SetWeek", "SetHoliday", "SetCompetence", "SetCompetence", "SetEmpCompetence", "SetCompetence" }, rows.Select(r => r.Split('|')[0]));
            Assert.StartsWith("SetClockMode|{\"TabDevParameters\":[{\"AdjustClockMode\":\"0\"}", rows[0]);
            Assert.Contains("{\"NtpServerIP\":\"\"}", rows[0]);
            // A new door's drive time is expected to default to 3.
            Assert.Contains("{\"D1DriveTime\":\"3\"}", rows[1]);
            Assert.Equal("SetUserInValidState|{\"TabDevParameters\":[{\"UserIn2ValidState\":\"1\"}]}", rows[2]);
            Assert.Equal("SetWeek|{\"TabWeek\":[{\"WeekPlanID\":\"" + week + "\",\"WeekDay\":\"1\",\"TimeStart\":\"08:00\",\"TimeEnd\":\"17:00\"}]}", rows[4]);
            Assert.StartsWith("SetCompetence|{\"TabPermission\":[{\"PermID\":\"9111\",\"ReaderID\":\"2\",\"VerifyMode\":\"1\"", rows[8]);
            Assert.Contains("\"GroupMethod\":\"1-2-3\",\"RemoteConfirm\":\"0,0\"", rows[8]);
            // Rows 11-13 are empty permission, child and user-permission tables, and row 14
            // repeats row 8's permission table exactly.
            Assert.Equal(new[] { "SetCompetence|{\"TabPermission\":[]}", "SetCompetence|{\"TabPermChild\":[]}", "SetEmpCompetence|{\"TabUserPermInfo\":[]}" }, rows.Skip(11).Take(3));
            Assert.Equal(rows[8], rows[14]);
        }

        [Fact]
        public void Job31_path_rules()
        {
            // Door type 2 gives this controller at least three doors, since `doors[2]` is used.
            int dev = Device("J11PATH01", 2);
            var doors = DoorListBll.Instance.GetWhere(" AND DeviceID=" + dev).OrderBy(x => x.DoorNo).Select(x => x.DoorID.ToString()).ToList();
            // The rule keeps the given order, third door then first. The door left out stays in
            // the unselected list.
            Assert.True(PathRuleBll.SetPathRule(new List<string> { doors[2], doors[0] }));
            Assert.Equal(new[] { doors[2], doors[0] }, PathRuleBll.GetPathRule().Rows.Cast<DataRow>().Select(r => r["DoorID"].ToString()));
            var free = PathRuleBll.GetUnselectedDoor().Rows.Cast<DataRow>().Select(r => r["DoorID"].ToString()).ToList();
            Assert.Contains(doors[1], free);
            Assert.DoesNotContain(doors[0], free);

            int e1 = Id("insert into Employee(EmpNo,EmpName,CardID) values('J11P1','路人甲','91131'); select @@IDENTITY");
            int e2 = Id("insert into Employee(EmpNo,EmpName,CardID) values('J11P2','路人乙','91132'); select @@IDENTITY");
            Q("insert into EmpActPath(EmpID,IsTemp,IsInValid,OpenPaths) values(@e1,0,1,'000'); insert into EmpActPath(EmpID,IsTemp,IsInValid,OpenPaths) values(@e2,0,1,'000')", new { e1, e2 });
            // Card 91131 with step 2 turns `OpenPaths` "000" into "010", setting the second
            // position. An unknown card updates 0 rows.
            Assert.Equal(1, PathRuleBll.UpdateEmpPath("91131", 2));
            Assert.Equal(0, PathRuleBll.UpdateEmpPath("91139", 2));
            Assert.Equal("010", Q("select OpenPaths from EmpActPath where EmpID=@e1", new { e1 }).Rows[0][0]);
            int n = PathRuleBll.CountPathAgainstRules();
            // At least the two employees added here break the rules. Rows from other tests may add
            // to the count, so the page size of 1000 is assumed to cover them all.
            Assert.True(n >= 2);
            var page = PathRuleBll.GetPathAgainstRules(1, 1000, "EmpID", "desc");
            Assert.Equal(n, page.Rows.Count);
            Assert.Contains("路人乙", page.Rows.Cast<DataRow>().Select(r => r["EmpName"].ToString()));
            // Resetting e1 and deleting e2 each take one employee out of the count, so it drops by
            // 2. Deleting also removes e2's `EmpActPath` row.
            PathRuleBll.ResetPathAgainstRule(new List<int> { e1 });
            PathRuleBll.DeletePathAgainstRule(new List<int> { e2 });
            Assert.Equal(n - 2, PathRuleBll.CountPathAgainstRules());
            Assert.Equal(0, Id("select count(*) from EmpActPath where EmpID=@e2", new { e2 }));
        }
    }
}
