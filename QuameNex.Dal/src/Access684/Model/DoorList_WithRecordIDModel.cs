/*
 * Lighter view of the DoorList table with four of DoorListModel's columns plus a RecordID.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 门列表(带记录号)
    /// </summary>
    [TableName("DoorList")]
    public class DoorList_WithRecordIDModel
    {
        public int DoorID { get; set; }
        public int DeviceID { get; set; }
        public int DoorNo { get; set; }
        public string DoorName { get; set; }
        /// <summary>
        /// LogBll&lt;T&gt; leaves out any property whose DbFieldAttribute reports IsDbField as
        /// false.
        /// </summary>
        [DbField(false)]
        public int RecordID { get; set; }
    }
}
