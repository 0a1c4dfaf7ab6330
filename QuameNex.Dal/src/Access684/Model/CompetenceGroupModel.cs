/*
 * Row of CompetenceGroup carrying both an id and a separate int code; CompetenceList and
 * DeviceCompetenceList rows point to it by CompetenceGroupID.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 权限组
    /// </summary>
    [TableName("CompetenceGroup")]
    public class CompetenceGroupModel
    {
        public int CompetenceGroupID { get; set; }
        public int CompetenceGroupCode { get; set; }
        public string CompetenceGroupName { get; set; }
        public string Remark { get; set; }
    }
}
