/*
 * One time slot of a week plan in the WeekList table; shares the WeekID field with WeekModel, and
 * times stay plain strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 周计划时段
    /// </summary>
    [TableName("WeekList")]
    public class WeekListModel
    {
        public int WeekListID { get; set; }
        public int WeekID { get; set; }
        public int WeekDay { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
}
