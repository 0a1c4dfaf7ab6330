/*
 * Row of HolidayList: one date with a start time and end time under a HolidayID. The date and
 * times are strings, and IsLoop is a bool.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 节假日时段
    /// </summary>
    [TableName("HolidayList")]
    public class HolidayListModel
    {
        public int HolidayListID { get; set; }
        public int HolidayID { get; set; }
        public string HolidayDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool IsLoop { get; set; }
    }
}
