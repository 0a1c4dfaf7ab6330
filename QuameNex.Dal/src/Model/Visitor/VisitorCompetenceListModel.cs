/*
 * Row class for table VisitorCompetenceList tying an EmployeeID to a CompetenceGroupDID, with a
 * card number and a password. ValidTimes, ValidPeriodEnd and OpenDoorTime are strings, so nothing
 * here checks their format.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Visitor
{
    [TableName("VisitorCompetenceList")]
    public class VisitorCompetenceListModel
    {
        public int ID { get; set; }
        public int EmployeeID { get; set; }
        public int CompetenceGroupDID { get; set; }
        public string CardNo { get; set; }
        public string PassWord { get; set; }
        public int UserState { get; set; }
        public int Arming { get; set; }
        public string ValidTimes { get; set; }
        public string ValidPeriodEnd { get; set; }
        public string OpenDoorTime { get; set; }
    }
}
