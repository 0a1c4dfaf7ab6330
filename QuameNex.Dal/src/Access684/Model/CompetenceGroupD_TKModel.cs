/*
 * Link row pairing a CompetenceGroupDID with a TKCompetenceGroupID; it has no id of its own.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    [TableName("CompetenceGroupD_TK")]
    public class CompetenceGroupD_TKModel
    {
        public int CompetenceGroupDID { get; set; }
        public int TKCompetenceGroupID { get; set; }
    }
}
