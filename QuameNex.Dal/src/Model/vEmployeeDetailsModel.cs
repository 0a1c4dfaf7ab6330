/*
 * Row class for vEmployeeDetails, combining employee and department columns. It carries up to four
 * card numbers, CardID through CardID4, and the flags IsCheck and IsTerminated. TerminateDate is
 * nullable, so it can hold null.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("vEmployeeDetails")]
    public class vEmployeeDetailsModel
    {
        public int EmpID { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public int DptID { get; set; }
        public string DptNo { get; set; }
        public string DptName { get; set; }
        public string CardID { get; set; }
        public string CardID2 { get; set; }
        public string CardID3 { get; set; }
        public string CardID4 { get; set; }
        public string Sex { get; set; }
        public string IDCard { get; set; }
        public string Phone { get; set; }
        public bool IsCheck { get; set; }
        public bool IsTerminated { get; set; }
        public DateTime? TerminateDate { get; set; }
    }
}
