/*
 * Tests DepartmentBll: a root department and a child under it are added, a repeated code and a
 * repeated name are each refused with their own message, and the tree JSON places the child after
 * its parent.
 */
using QuameNex.Bll;
using QuameNex.Model;
using Xunit;

namespace QuameNex.Tests
{
    public class DepartmentTests
    {
        public DepartmentTests() { TestDb.Start(); }

        [Fact]
        public void AddNewDepartment_builds_the_tree_and_refuses_duplicates()
        {
            var bll = DepartmentBll.Instance;
            Assert.True(bll.AddNewDepartment(new DepartmentModel { DptNo = "T01", DptName = "研发部", DptParntID = 0 }, out string msg), msg);
            var parent = bll.GetByNo("T01");
            Assert.True(bll.AddNewDepartment(new DepartmentModel { DptNo = "T02", DptName = "测试组", DptParntID = parent.DptID }, out msg), msg);

            // Only the code repeats here, so the code check refuses it; the next case repeats only
            // the name.
            Assert.False(bll.AddNewDepartment(new DepartmentModel { DptNo = "T01", DptName = "其它" }, out msg));
            Assert.Equal("部门编码已存在！", msg);
            Assert.False(bll.AddNewDepartment(new DepartmentModel { DptNo = "T03", DptName = "研发部" }, out msg));
            Assert.Equal("部门名称已存在！", msg);

            string tree = bll.GetDepartmentTreeJson();
            Assert.Contains("研发部", tree);
            // The pattern needs, in order, the parent name, a children key, then the child name.
            Assert.Matches("研发部.*children.*测试组", tree);
        }
    }
}
