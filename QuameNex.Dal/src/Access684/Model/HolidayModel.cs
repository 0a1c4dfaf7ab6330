/*
 * Holiday plan row of the Holiday table; its property names double as column names when
 * SqlServerDatabase builds and maps SQL.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 节假日计划
    /// </summary>
    [TableName("Holiday")]
    public class HolidayModel
    {
        public int HolidayID { get; set; }
        public int HolidayCode { get; set; }
        public string HolidayName { get; set; }
        public bool IsDefault { get; set; }
        public string Remark { get; set; }
    }
}
