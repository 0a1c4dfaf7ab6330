/*
 * Maps the StayAreas table: area ID, number and name.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 留宿区域
    /// </summary>
    [TableName("StayAreas")]
    public class StayAreaModel
    {
        public int AreaID { get; set; }
        public string AreaNo { get; set; }
        public string AreaName { get; set; }
    }
}
