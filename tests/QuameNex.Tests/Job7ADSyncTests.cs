/*
 * Runs ADBll.Instance.Sync twice against directory entries held in a JSON file and checks the
 * Department, ADOUMapping and Employee tables after each run. The constructor points the directory
 * setting at that file, WriteDirectory fills it with entries built by Ou and User, and Q, Emp and
 * DptId read results back. The second run, with a later cutoff, covers a rename, a new OU, a full
 * department and employee moves.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using QuameNex.Bll;
using QuameNex.Common.Data;
using Xunit;

namespace QuameNex.Tests
{
    public class Job7ADSyncTests
    {
        /// <summary>
        /// Static, so every test in the class shares one folder; the GUID suffix keeps it unique
        /// per process.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "quamenex-ad-" + Guid.NewGuid().ToString("N"));
        const string G1 = "11111111-0000-0000-0000-0000000000a1", G2 = "11111111-0000-0000-0000-0000000000a2", G3 = "11111111-0000-0000-0000-0000000000a3", G4 = "11111111-0000-0000-0000-0000000000a4";

        public Job7ADSyncTests()
        {
            TestDb.Start();
            var settings = ConfigurationManager.AppSettings;
            // AppSettings is read-only at run time; clearing its non-public IsReadOnly flag lets
            // the next line write the setting instead of throwing.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings["ADDiretory"] = "LDAP://" + Path.Combine(Dir, "ad.json");
        }

        /// <summary>
        /// The name is cut between the three-character prefix and the first comma, so
        /// "OU=J8研发,OU=J8总部,DC=q,DC=local" yields J8研发; a DN without a comma would throw.
        /// </summary>
        static string Ou(string guid, string dn, string when) => $"{{\"objectClass\":[\"top\",\"organizationalUnit\"],\"name\":\"{dn.Substring(3, dn.IndexOf(',') - 3)}\",\"objectGUID\":\"{guid}\",\"distinguishedName\":\"{dn}\",\"whenChanged\":\"{when}\"}}";
        static string User(string no, string cn, string dpt, string when) => $"{{\"objectClass\":[\"top\",\"person\",\"user\"],\"objectCategory\":\"person\",\"cn\":\"{cn}\",\"pager\":\"{no}\",\"department\":\"{dpt}\",\"whenChanged\":\"{when}\"}}";
        static void WriteDirectory(params string[] entries) { Directory.CreateDirectory(Dir); File.WriteAllText(Path.Combine(Dir, "ad.json"), "[" + string.Join(",", entries) + "]"); }
        static DataTable Q(string sql) => DataBaseCom._db.ExecuteDataTable(sql);
        /// <summary>
        /// Yields employee name, the department name stored on the employee row, and the joined
        /// department's current name, so a rename shows as a difference between the last two parts.
        /// </summary>
        static string Emp(string no) { var r = Q($"SELECT E.EmpName, E.DptName, D.DptName FROM Employee E JOIN Department D ON D.DptID=E.DptID WHERE E.EmpNo='{no}'").Rows[0]; return $"{r[0]}/{r[1]}/{r[2]}"; }
        static int DptId(string name) => Convert.ToInt32(Q($"SELECT DptID FROM Department WHERE DptName='{name}'").Rows[0][0]);

        [Fact]
        public void Sync_adds_and_updates_departments_mappings_and_employees()
        {
            // Timestamps are in generalized-time form; recent and feb fall after the respective
            // sync cutoffs, old before both.
            const string dc = ",DC=q,DC=local", recent = "20260105120000.0Z", old = "20251201000000.0Z", feb = "20260201000000.0Z";
            // child OUs listed before their parents: the sync orders them by reversed DN
            WriteDirectory(Ou(G3, "OU=J8测试,OU=J8研发,OU=J8总部" + dc, recent), Ou(G2, "OU=J8研发,OU=J8总部" + dc, recent), Ou(G1, "OU=J8总部" + dc, recent),
                Ou("11111111-0000-0000-0000-0000000000a9", "OU=J8旧部,OU=J8总部" + dc, old),
                User("J8001", "张三", "J8研发", recent), User("J8002", "李四", "J8测试", recent), User("J8003", "王五", "J8研发", recent),
                User("J8009", "旧人", "J8研发", old), User("J8008", "无部门", "J8无此部", recent),
                "{\"objectClass\":\"user\",\"objectCategory\":\"person\",\"cn\":\"无编号\",\"department\":\"J8研发\",\"whenChanged\":\"" + recent + "\"}");
            ADBll.Instance.Sync(new DateTime(2026, 1, 1));

            Assert.Equal(0, Convert.ToInt32(Q("SELECT DptParntID FROM Department WHERE DptName='J8总部'").Rows[0][0]));
            Assert.Equal(DptId("J8总部"), Convert.ToInt32(Q("SELECT DptParntID FROM Department WHERE DptName='J8研发'").Rows[0][0]));
            Assert.Equal(DptId("J8研发"), Convert.ToInt32(Q("SELECT DptParntID FROM Department WHERE DptName='J8测试'").Rows[0][0]));
            // J8旧部 differs from its siblings only in a whenChanged before the cutoff.
            Assert.Empty(Q("SELECT * FROM Department WHERE DptName='J8旧部'").Rows);
            // Each byte of Guid.ToByteArray becomes a backslash and two hex digits, so G2 gives
            // \11\11\11\11, eleven \00, then \a2.
            string Hex(Guid g) => string.Concat(g.ToByteArray().Select(b => "\\" + b.ToString("x2")));
            Assert.Equal(DptId("J8研发"), Convert.ToInt32(Q($"SELECT DepartmentID FROM ADOUMapping WHERE objectGUID='{Hex(new Guid(G2))}'").Rows[0][0]));
            Assert.Equal(3, Q("SELECT * FROM ADOUMapping WHERE DepartmentID IN (SELECT DptID FROM Department WHERE DptName LIKE 'J8%')").Rows.Count);
            Assert.Equal("张三/J8研发/J8研发", Emp("J8001"));
            Assert.Equal("李四/J8测试/J8测试", Emp("J8002"));
            // J8009 has an old whenChanged, J8008 names no existing OU, and the last entry has no
            // pager number.
            Assert.Empty(Q("SELECT * FROM Employee WHERE EmpNo IN ('J8008','J8009') OR EmpName='无编号'").Rows);

            // J8测试 is now full; J8研发 renamed; a new OU; J8001 moves into the full department, J8002 renamed, J8003 moves
            DataBaseCom._db.ExecuteNonQuery("UPDATE Department SET LimitCount=1 WHERE DptName='J8测试'");
            WriteDirectory(Ou(G1, "OU=J8总部" + dc, old), Ou(G2, "OU=J8开发,OU=J8总部" + dc, feb), Ou(G3, "OU=J8测试,OU=J8开发,OU=J8总部" + dc, old),
                Ou(G4, "OU=J8市场,OU=J8总部" + dc, feb),
                User("J8001", "张三", "J8测试", feb), User("J8002", "李小四", "J8测试", feb), User("J8003", "王五", "J8市场", feb), User("J8004", "赵六", "J8开发", feb));
            int rd = DptId("J8研发");
            ADBll.Instance.Sync(new DateTime(2026, 1, 15));

            // The ID, read before the second sync, survives the rename.
            Assert.Equal(rd, DptId("J8开发"));
            Assert.Equal(DptId("J8总部"), Convert.ToInt32(Q("SELECT DptParntID FROM Department WHERE DptName='J8市场'").Rows[0][0]));
            Assert.Equal(4, Q("SELECT * FROM ADOUMapping WHERE DepartmentID IN (SELECT DptID FROM Department WHERE DptName LIKE 'J8%')").Rows.Count);
            // J8测试 already holds 李四 under a limit of one, so 张三 stays in the renamed department
            // and the row's stored name still reads J8研发.
            Assert.Equal("张三/J8研发/J8开发", Emp("J8001"));
            Assert.Equal("李小四/J8测试/J8测试", Emp("J8002"));
            Assert.Equal("王五/J8市场/J8市场", Emp("J8003"));
            Assert.Equal("赵六/J8开发/J8开发", Emp("J8004"));
        }
    }
}
