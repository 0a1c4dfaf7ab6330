/*
 * Maps DoorList_Time rows, exposing only the DoorID column.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 门开放时段
    /// </summary>
    [TableName("DoorList_Time")]
    public class DoorList_TimeModel
    {
        public int DoorID { get; set; }
    }
}
