/*
 * Row of EmpDutyDay giving an employee one door between a start date and an end date, both held as
 * strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 人员值班(临时授权)
    /// </summary>
    [TableName("EmpDutyDay")]
    public class EmpDutyDayMode
    {
        public int DutyID { get; set; }
        public int Empid { get; set; }
        public int Doorid { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
