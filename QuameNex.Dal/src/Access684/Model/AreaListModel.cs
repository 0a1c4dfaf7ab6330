/*
 * Row of AreaList. An area points to its parent through AreaParentID, and AreaParentName is a
 * column of its own rather than a value derived from that id. Server addresses are strings and the
 * internet port is an int.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 设备区域表
    /// </summary>
    [TableName("AreaList")]
    public class AreaListModel
    {
        public int AreaID { get; set; }
        public string AreaName { get; set; }
        public int AreaParentID { get; set; }
        public string AreaParentName { get; set; }
        public string ServerLocalIp { get; set; }
        public string ServerInternetIp { get; set; }
        public int ServerInternetPort { get; set; }
        public string AreaAddress { get; set; }
        public string AreaContacts { get; set; }
        public string AreaPhone { get; set; }
    }
}
