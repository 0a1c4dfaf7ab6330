/*
 * Row of CompetenceList: one door rule under a CompetenceGroup, matching
 * CompetenceListAuthorityModel field for field apart from the ids, Category and RequestConfirm.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 权限列表
    /// </summary>
    [TableName("CompetenceList")]
    public class CompetenceListModel
    {
        public int CompetenceListID { get; set; }
        /// <summary>
        /// Rows built by CompetenceListAuthorityModel.ToCompetenceListModel arrive with 0 here, so
        /// the owning group has to be set before saving.
        /// </summary>
        public int CompetenceGroupID { get; set; }
        public int ObjectID { get; set; }
        public int Category { get; set; }
        public int DeviceID { get; set; }
        public int ValidDoorNo { get; set; }
        public int VerifyMode { get; set; }
        public int VerifyPasswd { get; set; }
        public int WeekID { get; set; }
        public int HolidayID { get; set; }
        public int GroupID { get; set; }
        public bool SameGroup { get; set; }
        public int GroupMethod1 { get; set; }
        public int GroupMethod2 { get; set; }
        public int GroupMethod3 { get; set; }
        public string GroupMethodOffDuty { get; set; }
        public int OfflineOpenModeEnable { get; set; }
        public bool RemoteConfirmSms { get; set; }
        public bool RemoteConfirmNetwork { get; set; }
        /// <summary>
        /// Has no counterpart in CompetenceListAuthorityModel, so converted rows start with false
        /// here.
        /// </summary>
        public bool RequestConfirm { get; set; }
        public string PermChild1 { get; set; }
        public string PermChild2 { get; set; }
        public string PermChild3 { get; set; }
        public string PermChild4 { get; set; }
        public string PermChild5 { get; set; }
        public string PermChild6 { get; set; }
        public int PermServiceCtrl { get; set; }
    }
}
