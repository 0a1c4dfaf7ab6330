/*
 * Active Directory person that ToDbModel converts to an EmployeeModel, copying only number, name
 * and department name.
 */
namespace QuameNex.Model.AD
{
    /// <summary>
    /// 域活动目录的人员（pager=人员编号，cn=姓名，department=部门名称）
    /// </summary>
    public class ADEmployee
    {
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public string DptName { get; set; }

        public EmployeeModel ToDbModel()
        {
            return new EmployeeModel { EmpNo = EmpNo, EmpName = EmpName, DptName = DptName };
        }
    }
}
