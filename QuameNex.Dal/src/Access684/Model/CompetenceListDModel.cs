using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 权限组设备
    /// </summary>
    [TableName("CompetenceListD")]
    public class CompetenceListDModel
    {
        /// <summary>
        /// A row names both a CompetenceGroupDID and a CompetenceGroupID together with the device.
        /// </summary>
        public int CompetenceListDID { get; set; }
        public int CompetenceGroupDID { get; set; }
        public int CompetenceGroupID { get; set; }
        public int DeviceID { get; set; }
    }
}
