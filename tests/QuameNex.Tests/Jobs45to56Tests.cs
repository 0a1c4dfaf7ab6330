using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Bll;
using QuameNex.Bll.Access683;
using QuameNex.Bll.Park;
using QuameNex.Common.Data;
using QuameNex.Model;
using QuameNex.Model.Face;
using QuameNex.Model.Park;
using QuameNex.Stubs.Devices;
using Xunit;

namespace QuameNex.Tests
{
    public class Jobs45to56Tests
    {
        public Jobs45to56Tests() { TestDb.Start(); }

        static DataTable Sql(string sql, object p = null) { return DataBaseCom._db.ExecuteDataTable(sql, p); }

        [Fact]
        public void Job45_face_terminals_areas_and_ad_schedules()
        {
            int a = FaceDeviceBll.Add(new FaceDevListModel { DevIP = "127.0.45.1", DevName = "J45门口", DevType = "FaceL", CommunicatePwd = "p1" });
            int b = FaceDeviceBll.Add(new FaceDevListModel { DevIP = "127.0.45.2", DevName = "J45后门", DevType = "HQFace", HQDevId = 7 });
            Assert.True(a > 0 && b > a);
            Assert.Equal(a, FaceDeviceBll.Add(new FaceDevListModel { DevIP = "127.0.45.1", DevName = "again" }));
            Assert.Contains(FaceDeviceBll.GetTypeAll("HQFace"), d => d.ID == b && d.HQDevId == 7);
            FaceDeviceBll.Edit(new FaceDevListModel { ID = b, DevIP = "127.0.45.2", DevName = "J45侧门", DevType = "HQFace", HQDevId = 8 });
            Assert.Equal("J45侧门", FaceDeviceBll.GetWhere(" AND ID=" + b).Single().DevName);
            Assert.Equal(1, FaceDeviceBll.Delete(b));
            Assert.DoesNotContain(FaceDeviceBll.GetAll(), d => d.ID == b);

            int area = FaceAreaBll.Add(new FaceAreaModel { Name = "J45楼", PID = 0, TreeLevel = 1 });
            FaceAreaBll.Add(new FaceAreaModel { Name = "J45层", PID = area, TreeLevel = 2 });
            Assert.Equal(1, FaceAreaBll.Edit(new FaceAreaModel { ID = area, Name = "J45大楼", TreeLevel = 1 }));
            Assert.Contains(FaceAreaBll.GetAll(), x => x.Name == "J45层" && x.PID == area);
            Assert.Equal(1, FaceAreaBll.Delete(area));

            int s1 = AdvScheduleBll.Add(new AdvSchedule { Name = "J45广告", StartDate = "2026-01-01", EndDate = "2026-02-01", ContentType = 1, Text = "欢迎" });
            int s2 = AdvScheduleBll.Add(new AdvSchedule { Name = "J45图片", ContentType = 2, Image = "a.jpg" });
            var s = AdvScheduleBll.Get(s1); s.Text = "再见";
            Assert.Equal(1, AdvScheduleBll.Edit(s));
            Assert.Equal("再见", AdvScheduleBll.Get(s1).Text);
            Assert.Equal(2, AdvScheduleBll.Delete(s1 + ",'" + s2 + "'"));
            Assert.Null(AdvScheduleBll.Get(s2));
        }

        [Fact]
        public void Job45_door_info_and_terminal_by_task()
        {
            FaceDeviceBll.Add(new FaceDevListModel { DevIP = "127.0.45.9", DevName = "J45任务", DevType = "AD" });
            int task = QuameNex.Dal.FaceDevListDal.Instance.InsertQuameNex_FaceTask("import_employee", "t", "127.0.45.9", 1, "", 0, "", "");
            Assert.Equal("J45任务", FaceDeviceBll.GetByTaskID(task.ToString()).DevName);
            Assert.Null(FaceDeviceBll.GetByTaskID("0"));
            Assert.Null(FaceDeviceBll.GetByTaskID("") .DevIP);
            Assert.Equal(0, FaceDeviceBll.GetDoorInfo("127.0.45.99").Rows.Count);
        }

        [Fact]
        public void Job51_elevator_groups_and_card_lists()
        {
            var g = TKCompetenceGroupBll.Instance;
            var r = Newtonsoft.Json.Linq.JObject.Parse(g.AddGroup(new TKCompetenceGroupModel { CompetenceGroupName = "J51一层" }));
            Assert.True((bool)r["Success"]);
            int gid = (int)r["Data"];
            int gid2 = (int)Newtonsoft.Json.Linq.JObject.Parse(g.AddGroup(new TKCompetenceGroupModel { CompetenceGroupName = "J51二层" }))["Data"];
            Assert.Contains("已存在", g.AddGroup(new TKCompetenceGroupModel { CompetenceGroupName = "J51一层" }));
            Assert.Contains("已存在", g.UpdateGroup(new TKCompetenceGroupModel { CompetenceGroupID = gid2, CompetenceGroupName = "J51一层" }));
            Assert.Contains("UpdateSuccess", g.UpdateGroup(new TKCompetenceGroupModel { CompetenceGroupID = gid2, CompetenceGroupName = "J51三层" }));

            var c = TKCardListBll.Instance;
            Assert.Contains("AddSuccess", c.UpdateCardList(new TKCardListModel { CardNo = "J51C1", DeviceID = 51, CompetenceGroupID = gid }));
            Assert.Contains("UpdateSuccess", c.UpdateCardList(new TKCardListModel { CardNo = "J51C1", DeviceID = 51, CompetenceGroupID = gid2 }));
            c.UpdateCardList(new TKCardListModel { CardNo = "J51C2", DeviceID = 52, CompetenceGroupID = gid });
            Assert.Equal(gid2, c.GetWhere(" AND CardNo='J51C1'").Single().CompetenceGroupID);
            Assert.True(c.HasCardGroupBy("J51C2"));
            Assert.Contains("已经使用", g.DeleteGroup(gid));
            c.Delete("J51C2", 52);
            Assert.Contains("DeleteSuccess", g.DeleteGroup(gid));
            int id = c.GetWhere(" AND CardNo='J51C1'").Single().ID;
            Assert.Contains("DeleteSuccess", c.DeleteGroup(id));
            Assert.Contains("DeleteFailed", c.DeleteGroup(id));
            c.UpdateCardList(new TKCardListModel { CardNo = "J51C3", DeviceID = 53 });
            c.ClearDevice(53);
            Assert.False(c.HasCardGroupBy("J51C3"));

            g.AddCardPermGroupRelate(new List<string> { "J51A", "J51B" }, 5100);
            var rel = g.GetAllCardPermGroupRelates();
            Assert.Equal(new[] { "J51A", "J51B" }, rel[5100]);
            var ids = Sql("SELECT ID FROM TK_Card_PermGroup WHERE GroupID=5100").Rows.Cast<DataRow>().Select(x => x[0].ToString());
            g.DeleteCardPermGroupRelate(string.Join(", ", ids));
            Assert.False(g.GetAllCardPermGroupRelates().ContainsKey(5100));

            DataBaseCom._db.ExecuteNonQuery("INSERT INTO Cardlist(CardID,IsTKSended) VALUES('J51K',0)");
            CardlistBll.Instance.UpdateIsTKSended("J51K", true);
            Assert.Equal(true, Sql("SELECT IsTKSended FROM Cardlist WHERE CardID='J51K'").Rows[0][0]);
        }

        [Fact]
        public void Job56_legacy_683_rights()
        {
            DataBaseCom._db.ExecuteNonQuery("INSERT INTO DDriveList(DriveID,DriveName) VALUES(5601,'J56控制器'); INSERT INTO DReaderList(ReaderID,DriveID,ReaderName) VALUES(56011,5601,'一门'); INSERT INTO DReaderList(ReaderID,DriveID,ReaderName) VALUES(56012,5601,'二门'); INSERT INTO CommonRights(GName,ReaderID) VALUES('J56组',56011)");
            Assert.Contains(DeviceBll.Instance.GetAll(), d => d.DriveID == 5601);
            Assert.Equal(2, DoorBll.Instance.GetByDeviceID(5601).Count);
            Assert.Contains(DoorBll.Instance.GetAll(), d => d.ReaderID == 56012);
            var withGroup = DoorBll.Instance.GetDoorNotInCommonRights();
            Assert.Contains(withGroup, d => d.ReaderID == 56011);
            Assert.DoesNotContain(withGroup, d => d.ReaderID == 56012);
            Assert.Single(CommonRightsBll.Instance.GetAll(" and GName='J56组'"));
            Assert.Empty(DoorBll.Instance.GetByEmpID(5699));

            EmpRDoorsBll.Instance.AddEmpRDoors(5699, 56011);
            EmpRDoorsBll.Instance.AddEmpRDoors(5699, 56012);
            EmpRDoorsBll.Instance.DeleteByEmpIDAndReaderID(5699, 56011);
            Assert.Equal(56012, EmpRDoorsBll.Instance.GetByEmpID(5699).Single().ReaderID);
            EmpRDoorsBll.Instance.DeleteByEmpID(5699);
            Assert.Empty(EmpRDoorsBll.Instance.GetByEmpID(5699));
            EmpRGroupsBll.Instance.AddEmpRGroups(5699, "J56组");
            EmpRGroupsBll.Instance.AddEmpRGroups(5699, "J56'乙");
            EmpRGroupsBll.Instance.DeleteByEmpIDAndGName(5699, "J56'乙");
            Assert.Equal("J56组", EmpRGroupsBll.Instance.GetByEmpID(5699).Single().GName);
            EmpRGroupsBll.Instance.DeleteByEmpID(5699);
            Assert.Empty(EmpRGroupsBll.Instance.GetByEmpID(5699));

            RightDown683Bll.Instance.AddRightDown683(5699);
            RightDown683Bll.Instance.AddRightDown683(5699, "J56CARD", "J56NO");
            var rows = Sql("SELECT CardID,EmpNo,Status FROM RightDown683 WHERE EmpID=5699 ORDER BY CardID");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("J56CARD", rows.Rows[1]["CardID"]);
            Assert.Equal(0, rows.Rows[1]["Status"]);
        }
    }
}
