/*
 * Row of DoorTimeZone: a start and end pair for one door on one WeekDay, with a DoorOption int;
 * the times are strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 门开闭时段
    /// </summary>
    [TableName("DoorTimeZone")]
    public class DoorTimeZoneModel
    {
        public int TimeZoneID { get; set; }
        public int DoorID { get; set; }
        public int WeekDay { get; set; }
        public string TimeZoneStart { get; set; }
        public string TimeZoneEnd { get; set; }
        public int DoorOption { get; set; }
    }
}
