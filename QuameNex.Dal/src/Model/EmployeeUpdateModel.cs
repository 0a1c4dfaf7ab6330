/*
 * Carries the full set of editable Employee columns for one update. These cover personal details,
 * department, two photos, credentials, four card slots and a flag per subsystem. Every member is
 * an auto-property, so a new instance holds nulls, zeros and false until the caller fills it.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Employee")]
    public class EmployeeUpdateModel
    {
        public int UserNo { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public string Sex { get; set; }
        public string NationName { get; set; }
        /// <summary>
        /// BirthDay is text rather than DateTime, so its format is whatever the caller writes;
        /// nothing here parses or checks it.
        /// </summary>
        public string BirthDay { get; set; }
        public int DptID { get; set; }
        public string IDCard { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string DptName { get; set; }
        public byte[] Photo { get; set; }
        public byte[] Photo1 { get; set; }
        public string Pwd { get; set; }
        public string IDCode { get; set; }
        public bool IsVisitors { get; set; }
        public int FP3UserId { get; set; }
        /// <summary>
        /// CardID through CardID4 are four independent strings, with no check that they differ.
        /// </summary>
        public string CardID { get; set; }
        public string CardID2 { get; set; }
        public string CardID3 { get; set; }
        public string CardID4 { get; set; }
        /// <summary>
        /// These bool flags default to false, so a model built without setting them leaves each one
        /// false.
        /// </summary>
        public bool IsDoor { get; set; }
        public bool Ispatrol { get; set; }
        public bool Ischeck { get; set; }
        public bool Ispark { get; set; }
        public bool IsTK { get; set; }
        public bool AntiPassEnable { get; set; }
        public string Remark { get; set; }
        public string WorkComp { get; set; }
        public string WorkPos { get; set; }
        public string CarNo { get; set; }
        public bool IsTerminated { get; set; }
        public string DuressPwd { get; set; }
        public int FaceUserType { get; set; }
        public bool IsShortTerm { get; set; }
    }
}
