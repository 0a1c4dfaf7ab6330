/*
 * A named schedule with one string per weekday, Schedule_MON through Schedule_SUN, plus a W_OR_D
 * string.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_ScheduleInfo")]
    public class QuameNex_ScheduleInfoModel
    {
        public int ID { get; set; }
        public string Schedule_Name { get; set; }
        /// <summary>
        /// The seven weekday fields are independent strings; nothing here links them or checks
        /// their content.
        /// </summary>
        public string Schedule_MON { get; set; }
        public string Schedule_TUE { get; set; }
        public string Schedule_WED { get; set; }
        public string Schedule_THU { get; set; }
        public string Schedule_FRI { get; set; }
        public string Schedule_SAT { get; set; }
        public string Schedule_SUN { get; set; }
        public string W_OR_D { get; set; }
    }
}
