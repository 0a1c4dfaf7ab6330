/*
 * Link row assigning a CompetenceGroup to a device, with no id column of its own.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 设备权限组
    /// </summary>
    [TableName("DeviceCompetenceList")]
    public class DeviceCompetenceListModel
    {
        public int DeviceID { get; set; }
        public int CompetenceGroupID { get; set; }
    }
}
