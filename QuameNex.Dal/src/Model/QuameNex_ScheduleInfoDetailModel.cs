/*
 * For each Schedule_ID and PR_ID, gives a start and an end as an int day plus a time string, with
 * int Route_Time and Patrol_Count.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_ScheduleInfoDetail")]
    public class QuameNex_ScheduleInfoDetailModel
    {
        public int Schedule_ID { get; set; }
        public int PR_ID { get; set; }
        public int Begin_Day { get; set; }
        public string Begin_Time { get; set; }
        public int End_Day { get; set; }
        public string End_Time { get; set; }
        public int Route_Time { get; set; }
        public int Patrol_Count { get; set; }
    }
}
