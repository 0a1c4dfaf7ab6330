/*
 * Maps the Employee table that EmployeeDal reads and writes. An employee can hold four cards in
 * CardID through CardID4, and CardNo goes with slot 1. IsDoor and IsCheck are the flags written
 * alongside cards. Termination uses IsTerminated plus a nullable TerminateDate.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("Employee")]
    public class EmployeeModel
    {
        public int EmpID { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public int DptID { get; set; }
        public string DptName { get; set; }
        public string CardID { get; set; }
        public string CardID2 { get; set; }
        public string CardID3 { get; set; }
        public string CardID4 { get; set; }
        public string CardNo { get; set; }
        public string IDCode { get; set; }
        public string Pwd { get; set; }
        public string DuressPwd { get; set; }
        public int UserNo { get; set; }
        public bool IsCheck { get; set; }
        public bool AntiPassEnable { get; set; }
        public string FaceFeature { get; set; }
        public string MaskFaceFeature { get; set; }
        public int FP3UserId { get; set; }
        public int FaceUserType { get; set; }
        public bool IsTerminated { get; set; }
        /// <summary>
        /// Nullable so an active employee can have no date; BatchTerminate passes this value
        /// straight into the TerminateDate column.
        /// </summary>
        public DateTime? TerminateDate { get; set; }
        public int IsOutSource { get; set; }
        public string Sex { get; set; }
        public string IDCard { get; set; }
        public string NationName { get; set; }
        public string BirthDay { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Photo and Photo1 are raw bytes read by separate single-column queries, while FaceFeature
        /// and MaskFaceFeature are stored as strings.
        /// </summary>
        public byte[] Photo { get; set; }
        public byte[] Photo1 { get; set; }
        public string WorkComp { get; set; }
        public string WorkPos { get; set; }
        public string CarNo { get; set; }
        public bool IsDoor { get; set; }
        public bool IsPark { get; set; }
        public bool IsPatrol { get; set; }
        public bool IsTK { get; set; }
        public bool IsVisitors { get; set; }
        public bool IsShortTerm { get; set; }
        public string Remark { get; set; }
    }
}
