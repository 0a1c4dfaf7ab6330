/*
 * Week plan header row of the Week table; WeekID is declared first, so BaseRepository keys on it
 * and auto-generates it when 0.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 周计划
    /// </summary>
    [TableName("Week")]
    public class WeekModel
    {
        public int WeekID { get; set; }
        public int WeekCode { get; set; }
        public string WeekName { get; set; }
        public bool IsDefault { get; set; }
        public string Remark { get; set; }
    }
}
