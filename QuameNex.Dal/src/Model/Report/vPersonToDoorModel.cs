/*
 * Flattens an employee's id, number, name, department and card number with a door id and name and
 * a device id and name into one vPersonToDoor row.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Report
{
    [TableName("vPersonToDoor")]
    public class vPersonToDoorModel
    {
        public int EmpID { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public string DptName { get; set; }
        public string CardNo { get; set; }
        public int DoorID { get; set; }
        public string DoorName { get; set; }
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }
    }
}
