/*
 * Row of CompetenceGroupD. Its CompetenceGroupDID is the value that CompetenceListD,
 * CompetenceGroupD_TK and EmpCompetenceList rows carry, and its flags are ints, not bools.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 权限组主表
    /// </summary>
    [TableName("CompetenceGroupD")]
    public class CompetenceGroupDModel
    {
        public int CompetenceGroupDID { get; set; }
        public string CompetenceGroupDName { get; set; }
        public int IsHidden { get; set; }
        public int IsVisitors { get; set; }
        public int VisitorsPermID { get; set; }
        public string Remark { get; set; }
    }
}
