/*
 * Row class for table T_Employee, holding one person's identity, card, photo and competence-group
 * data in a single object. Photo and USBPhoto are raw byte arrays, and the CompetenceGroup
 * properties carry the group's ID, name and type alongside the person.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model.Visitor
{
    [TableName("T_Employee")]
    public class TEmployeeModel
    {
        public int EmpID { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public string Sex { get; set; }
        public int Pnum { get; set; }
        public string CardType { get; set; }
        public string IDCard { get; set; }
        public string Phone { get; set; }
        public byte[] Photo { get; set; }
        public byte[] USBPhoto { get; set; }
        public string CardID { get; set; }
        public string CardNo { get; set; }
        public string CarNo { get; set; }
        public string DptName { get; set; }
        public string Remarks { get; set; }
        public string Carriedby { get; set; }
        public string Workaddr { get; set; }
        public string UG_Phone { get; set; }
        public string AccessDepartment { get; set; }
        public string AccessPerson { get; set; }
        /// <summary>
        /// EnterDate and ReturnDate may be null, whereas EndTime can never be null and reads
        /// DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime? EnterDate { get; set; }
        public DateTime? ReturnDate { get; set; }
        public DateTime EndTime { get; set; }
        public int CompetenceGroupId { get; set; }
        public string CompetenceGroupName { get; set; }
        public int CompetenceGroupType { get; set; }
    }
}
