/*
 * Has no TableName attribute; it repeats EmpDutyDayMode's five fields and adds the door name,
 * employee number and employee name.
 */
namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 人员值班查询结果
    /// </summary>
    public class EmpDutyMode
    {
        public int DutyID { get; set; }
        public int Empid { get; set; }
        public int Doorid { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string DoorName { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
    }
}
