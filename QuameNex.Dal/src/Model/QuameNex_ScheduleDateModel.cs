/*
 * Pairs a Schedule_ID with a Schedule_Date held as a string.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_ScheduleDate")]
    public class QuameNex_ScheduleDateModel
    {
        public int Schedule_ID { get; set; }
        public string Schedule_Date { get; set; }
    }
}
