/*
 * Maps EmpRGroups rows linking an employee to a group name.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access683
{
    [TableName("EmpRGroups")]
    public class EmpRGroupsModel
    {
        public int EmpID { get; set; }
        public string GName { get; set; }
    }
}
