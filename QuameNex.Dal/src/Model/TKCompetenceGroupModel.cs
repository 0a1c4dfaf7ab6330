/*
 * Names a CompetenceGroupID with CompetenceGroupName in TKCompetenceGroup.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKCompetenceGroup")]
    public class TKCompetenceGroupModel
    {
        public int CompetenceGroupID { get; set; }
        public string CompetenceGroupName { get; set; }
    }
}
