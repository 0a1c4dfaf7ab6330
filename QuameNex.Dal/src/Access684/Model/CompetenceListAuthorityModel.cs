/*
 * Row of CompetenceListAuthority carrying a door rule for one device, plus a converter into
 * CompetenceListModel. The rule fields share names and types with CompetenceListModel, so the
 * conversion is a straight field-by-field copy. The confirmation options and SameGroup are bools,
 * while the other settings are ints or strings.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 公共权限授权规则
    /// </summary>
    [TableName("CompetenceListAuthority")]
    public class CompetenceListAuthorityModel
    {
        public int Id { get; set; }
        public int ObjectID { get; set; }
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
        public string PermChild1 { get; set; }
        public string PermChild2 { get; set; }
        public string PermChild3 { get; set; }
        public string PermChild4 { get; set; }
        public string PermChild5 { get; set; }
        public string PermChild6 { get; set; }
        public int PermServiceCtrl { get; set; }
        public int CreateBy { get; set; }
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// 转为权限组的门权限行(Category、ObjectID 为 0)
        /// </summary>
        public CompetenceListModel ToCompetenceListModel()
        {
            // CompetenceListID and CompetenceGroupID stay 0, and RequestConfirm stays false
            // because this model has no such field. Id, ObjectID, CreateBy and CreateDate are not
            // copied. A field added to both models must also be added here, or the converted row
            // silently drops it.
            return new CompetenceListModel
            {
                DeviceID = DeviceID, ValidDoorNo = ValidDoorNo, VerifyMode = VerifyMode, VerifyPasswd = VerifyPasswd,
                WeekID = WeekID, HolidayID = HolidayID, GroupID = GroupID, SameGroup = SameGroup,
                GroupMethod1 = GroupMethod1, GroupMethod2 = GroupMethod2, GroupMethod3 = GroupMethod3, GroupMethodOffDuty = GroupMethodOffDuty,
                OfflineOpenModeEnable = OfflineOpenModeEnable, RemoteConfirmSms = RemoteConfirmSms, RemoteConfirmNetwork = RemoteConfirmNetwork,
                PermChild1 = PermChild1, PermChild2 = PermChild2, PermChild3 = PermChild3, PermChild4 = PermChild4,
                PermChild5 = PermChild5, PermChild6 = PermChild6, PermServiceCtrl = PermServiceCtrl
            };
        }
    }
}
