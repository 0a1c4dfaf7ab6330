using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using Xunit;

namespace QuameNex.Tests
{
    public class Jobs11to19Tests
    {
        public Jobs11to19Tests() { TestDb.Start(); }

        static JObject J(string s) => JObject.Parse(s);
        static DataTable Q(string sql, object p = null) => DataBaseCom._db.ExecuteDataTable(sql, p);

        [Fact]
        public void Job11_week_and_holiday_programs()
        {
            var w = J(WeekBll.Instance.AddWeek(new WeekModel { WeekName = "j10周A", IsDefault = true }));
            Assert.True((bool)w["Success"], (string)w["Message"]);
            int weekId = (int)w["Data"];
            Assert.False((bool)J(WeekBll.Instance.AddWeek(new WeekModel { WeekName = "j10周A" }))["Success"]);
            var wl = J(WeekListBll.Instance.AddWeekList(new WeekListModel { WeekID = weekId, StartTime = "08:00", EndTime = "12:00" }, "1,2"));
            Assert.True((bool)wl["Success"], (string)wl["Message"]);
            var clash = J(WeekListBll.Instance.AddWeekList(new WeekListModel { WeekID = weekId, StartTime = "11:00", EndTime = "13:00" }, "1"));
            Assert.False((bool)clash["Success"]);
            Assert.Contains("交叉", (string)clash["Message"]);
            Assert.Equal(2, Q("select * from WeekList where WeekID=@weekId", new { weekId }).Rows.Count);
            Assert.Contains("j10周A", WeekBll.Instance.WeekJson());
            Assert.True((bool)J(WeekBll.Instance.DeleteWeek(weekId))["Success"]);
            Assert.Equal(0, Q("select * from WeekList where WeekID=@weekId", new { weekId }).Rows.Count);

            var h = J(HolidayBll.Instance.AddHoliday(new HolidayModel { HolidayName = "j10假A" }));
            Assert.True((bool)h["Success"], (string)h["Message"]);
            int hid = (int)h["Data"];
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
            Assert.Equal("权限组名称已存在！", (string)J(CompetenceGroupBll.Instance.AddGroup(new CompetenceGroupModel { CompetenceGroupName = "j10组A" }))["Message"]);
            var l = J(CompetenceListBll.Instance.AddCompetenceList(new CompetenceListModel { CompetenceGroupID = gid, WeekID = 1, VerifyMode = 1 }, "1,2"));
            Assert.Equal("AddSuccess", (string)l["Message"]);
            Assert.Contains("[门2]", (string)J(CompetenceListBll.Instance.AddCompetenceList(new CompetenceListModel { CompetenceGroupID = gid }, "2"))["Message"]);
            var rows = Q("select CompetenceListID,ValidDoorNo,WeekID from CompetenceList where CompetenceGroupID=@gid order by ValidDoorNo", new { gid });
            Assert.Equal(new[] { 1, 2 }, rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ValidDoorNo"])));
            int lid = Convert.ToInt32(rows.Rows[0]["CompetenceListID"]);
            Assert.False((bool)J(CompetenceListBll.Instance.UpdateCompetenceList(new CompetenceListModel { CompetenceListID = lid, CompetenceGroupID = gid, ValidDoorNo = 2 }))["Success"]);
            Assert.True((bool)J(CompetenceListBll.Instance.UpdateCompetenceList(new CompetenceListModel { CompetenceListID = lid, CompetenceGroupID = gid, ValidDoorNo = 3, WeekID = 1 }))["Success"]);
            Assert.True((bool)J(CompetenceListBll.Instance.GetCompetenceEntity(gid, 3))["Success"]);

            int gid2 = (int)J(CompetenceGroupBll.Instance.AddGroup(new CompetenceGroupModel { CompetenceGroupName = "j10组B" }))["Data"];
            Assert.True((bool)J(CompetenceListBll.Instance.CopyCompetenceList(gid, gid2))["Success"]);
            Assert.Equal("目标权限组已存在权限列表，不允许复制。", (string)J(CompetenceListBll.Instance.CopyCompetenceList(gid, gid2))["Message"]);
            Assert.Equal(2, Q("select * from CompetenceList where CompetenceGroupID=@gid2", new { gid2 }).Rows.Count);
            Assert.Contains("j10组B", CompetenceGroupBll.Instance.CompetenceGroupJson());

            Assert.True((bool)J(CompetenceListBll.Instance.DeleteCompetenceList(lid))["Success"]);
            Assert.True((bool)J(CompetenceGroupBll.Instance.DeleteGroup(gid2))["Success"]);
            Assert.Equal(0, Q("select * from CompetenceList where CompetenceGroupID=@gid2", new { gid2 }).Rows.Count);
        }
    }
}
