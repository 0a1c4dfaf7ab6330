using System;
using System.Data;
using System.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Model;
using QuameNex.Bll.Access684;
using QuameNex.Common.Data;
using Xunit;

namespace QuameNex.Tests
{
    public class Jobs20to35Tests
    {
        public Jobs20to35Tests() { TestDb.Start(); }

        static DataTable Q(string sql, object p = null) { return DataBaseCom._db.ExecuteDataTable(sql, p); }
        static int Id(string sql, object p = null) { return Convert.ToInt32(Q(sql, p).Rows[0][0]); }

        // roles G <- P <- C (RoleOperatorID points up); the user holds C; only P is granted anything
        static int[] Roles(string tag)
        {
            int g = Id("insert into Sys_Roles(RoleName,RoleOperatorID) values(@n,0); select @@IDENTITY", new { n = tag + "G" });
            int p = Id("insert into Sys_Roles(RoleName,RoleOperatorID) values(@n,@o); select @@IDENTITY", new { n = tag + "P", o = g });
            int c = Id("insert into Sys_Roles(RoleName,RoleOperatorID) values(@n,@o); select @@IDENTITY", new { n = tag + "C", o = p });
            int u = Id("insert into Sys_UserRoles(UserID,RoleID) values(@u,@c); select @@IDENTITY", new { u = 91100 + c, c });
            return new[] { g, p, c, 91100 + c };
        }

        static int Device(string sn, int doorType = 1, int area = 0)
        {
            string r = DeviceListBll.Instance.AddDevice(new DeviceListModel { DeviceName = sn, DeviceSerialNumber = sn, DoorType = doorType, AreaID = area });
            Assert.Contains("\"Success\":true", r);
            return DeviceListBll.Instance.GetBySn(sn).DeviceID;
        }

        [Fact]
        public void Job20_areas_and_role_limited_trees()
        {
            var bll = AreaListBll.Instance;
            Assert.Contains("\"Success\":true", bll.AddAreaList(new AreaListModel { AreaName = "J11区A", ServerLocalIp = "10.0.0.1" }, null));
            int a = bll.GetAll().Single(x => x.AreaName == "J11区A").AreaID;
            Assert.Contains("\"Success\":true", bll.AddAreaList(new AreaListModel { AreaName = "J11区B", AreaParentID = a, ServerLocalIp = "10.0.0.2" }, null));
            Assert.Contains("\"Success\":true", bll.AddAreaList(new AreaListModel { AreaName = "J11区Z", ServerLocalIp = "10.0.0.3" }, null));
            int b = bll.GetAll().Single(x => x.AreaName == "J11区B").AreaID;
            Assert.Contains("区域名称已存在", bll.AddAreaList(new AreaListModel { AreaName = "J11区B" }, null));
            Device("J11AREA01", 1, b);
            Assert.Contains("上级区域已绑定设备", bll.AddAreaList(new AreaListModel { AreaName = "J11区C", AreaParentID = b }, null));
            Assert.Contains("区域下已绑定设备", bll.DeleteAreaList(b));
            Assert.Contains("有下级区域数据", bll.DeleteAreaList(a));
            Assert.True(bll.HasAreaByName("J11区A") && !bll.HasAreaByName("J11区A", a));

            var r = Roles("J11AR");
            Q("insert into Sys_Roles_Area(RoleID,AreaID) values(@p,@a)", new { p = r[1], a });
            Model.LoginUtil._user = new Model.User { KeyId = r[3] };
            string tree = bll.GetAreaTreeData(false);
            Assert.Contains("J11区A", tree);
            Assert.DoesNotContain("J11区Z", tree);
            Assert.Equal(r[1], Model.LoginUtil._user.UserOperatorID);
            string ipTree = bll.GetAreaTreeDataToIp(false);
            Assert.Contains("J11区A(10.0.0.1)", ipTree);
            Assert.DoesNotContain("J11区Z", ipTree);
            Model.LoginUtil._user = new Model.User { KeyId = 1, IsAdmin = true };
            Assert.Contains("J11区Z", bll.GetAreaTreeData(true));
        }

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
    }
}
