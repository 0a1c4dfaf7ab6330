/*
 * Plain row without a table mapping that ties an employee and a PermID to a device and one valid
 * door number.
 */
namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 人员公共权限的有效门点
    /// </summary>
    public class EmpCompValidDoor
    {
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public int PermID { get; set; }
        public int DeviceID { get; set; }
        public int ValidDoorNo { get; set; }
    }
}
