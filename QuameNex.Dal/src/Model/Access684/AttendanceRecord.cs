/*
 * Plain attendance row with employee, department, door and record time held as text; it has no
 * TableName mapping.
 */
namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 考勤记录
    /// </summary>
    public class AttendanceRecord
    {
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public string DptName { get; set; }
        public string RecordTime { get; set; }
        public string DoorName { get; set; }
        public int AttendanceIO { get; set; }
    }
}
