/*
 * A parking-focused slice of the Employee table: identity, department name, plate number and an
 * IsPark flag, with no logic.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Employee")]
    public class EmployeeModel_Park
    {
        public int EmpID { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public string DptName { get; set; }
        public string CarNo { get; set; }
        public bool IsPark { get; set; }
    }
}
