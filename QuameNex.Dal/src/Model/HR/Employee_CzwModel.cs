/*
 * A slim Employee projection: EmpID, number, name, DptID and DptName, and a single CardID, with no
 * logic.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.HR
{
    [TableName("Employee")]
    public class Employee_CzwModel
    {
        public int EmpID { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public int DptID { get; set; }
        public string DptName { get; set; }
        public string CardID { get; set; }
    }
}
