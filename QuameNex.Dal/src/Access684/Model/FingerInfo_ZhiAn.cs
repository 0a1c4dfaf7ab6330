/*
 * Row of the QuameNex_FingerInfo_ZhiAn table, whose name differs from the class name, so
 * table-based code must read the TableName attribute. One row per EmpID holds two sets of ten
 * string codes, the second set prefixed Column2_. It also holds ten IsForce flags numbered like
 * the codes, e.g. Left1IsForce beside LeftCode1.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 指纹(智安)
    /// </summary>
    [TableName("QuameNex_FingerInfo_ZhiAn")]
    public class FingerInfo_ZhiAn
    {
        public int EmpID { get; set; }
        public string LeftCode1 { get; set; }
        public string LeftCode2 { get; set; }
        public string LeftCode3 { get; set; }
        public string LeftCode4 { get; set; }
        public string LeftCode5 { get; set; }
        public string RightCode1 { get; set; }
        public string RightCode2 { get; set; }
        public string RightCode3 { get; set; }
        public string RightCode4 { get; set; }
        public string RightCode5 { get; set; }
        public string Column2_LeftCode1 { get; set; }
        public string Column2_LeftCode2 { get; set; }
        public string Column2_LeftCode3 { get; set; }
        public string Column2_LeftCode4 { get; set; }
        public string Column2_LeftCode5 { get; set; }
        public string Column2_RightCode1 { get; set; }
        public string Column2_RightCode2 { get; set; }
        public string Column2_RightCode3 { get; set; }
        public string Column2_RightCode4 { get; set; }
        public string Column2_RightCode5 { get; set; }
        public bool Left1IsForce { get; set; }
        public bool Left2IsForce { get; set; }
        public bool Left3IsForce { get; set; }
        public bool Left4IsForce { get; set; }
        public bool Left5IsForce { get; set; }
        public bool Right1IsForce { get; set; }
        public bool Right2IsForce { get; set; }
        public bool Right3IsForce { get; set; }
        public bool Right4IsForce { get; set; }
        public bool Right5IsForce { get; set; }
        /// <summary>
        /// FaceUserPwd is the only field outside the Left and Right pattern.
        /// </summary>
        public string FaceUserPwd { get; set; }
    }
}
