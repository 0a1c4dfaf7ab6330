/*
 * Row of CompetenceListAuthorityEmployee holding one employee's card, state and validity settings,
 * with creator id and creation time.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 人员公共权限
    /// </summary>
    [TableName("CompetenceListAuthorityEmployee")]
    public class CompetenceListAuthorityEmployeeModel
    {
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public string CardNo { get; set; }
        public int UserState { get; set; }
        public int Arming { get; set; }
        public int ValidTimes { get; set; }
        /// <summary>
        /// Validity bounds are kept as strings, not DateTime.
        /// </summary>
        public string ValidPeriodStart { get; set; }
        public string ValidPeriodEnd { get; set; }
        public int OpenDoorTime { get; set; }
        /// <summary>
        /// IsDownload is an int here but a bool on EmpCompetenceListModel, so copying between the
        /// two needs a conversion.
        /// </summary>
        public int IsDownload { get; set; }
        public int CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
