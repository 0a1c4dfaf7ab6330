/*
 * Lists holidays by Id, with HolidayDate kept as a string rather than a DateTime.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Report
{
    /// <summary>
    /// 考勤节假日
    /// </summary>
    [TableName("AttenceHoliday")]
    public class AttenceHoliday
    {
        public int Id { get; set; }
        public string HolidayDate { get; set; }
    }
}
