/*
 * Row of EmpCompetenceList granting one employee a CompetenceGroupD, together with card, password,
 * state and validity settings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 人员权限
    /// </summary>
    [TableName("EmpCompetenceList")]
    public class EmpCompetenceListModel
    {
        public int EmpCompetenceID { get; set; }
        public int EmployeeID { get; set; }
        public int CompetenceGroupDID { get; set; }
        public string CardNo { get; set; }
        public string PassWord { get; set; }
        public string DuressPwd { get; set; }
        public int UserState { get; set; }
        public int Arming { get; set; }
        public int ValidTimes { get; set; }
        public string ValidPeriodStart { get; set; }
        public string ValidPeriodEnd { get; set; }
        public int OpenDoorTime { get; set; }
        public int Category { get; set; }
        public int PresonPrmID { get; set; }
        /// <summary>
        /// A bool here, while CompetenceListAuthorityEmployeeModel stores IsDownload as an int.
        /// </summary>
        public bool IsDownload { get; set; }
    }
}
