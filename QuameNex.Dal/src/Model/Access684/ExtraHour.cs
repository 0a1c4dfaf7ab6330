/*
 * Maps ExtraHour rows: a date, plus start and end times kept as strings.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 加班时段
    /// </summary>
    [TableName("ExtraHour")]
    public class ExtraHour
    {
        public int ID { get; set; }
        public DateTime Date { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
}
