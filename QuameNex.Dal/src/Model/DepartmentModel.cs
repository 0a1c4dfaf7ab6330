/*
 * Maps Department rows: the department's own ID, number and name, the DptParnt fields for its
 * parent, manager and phone, and limit and permission settings held as plain ints and strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Department")]
    public class DepartmentModel
    {
        public int DptID { get; set; }
        public string DptNo { get; set; }
        public string DptName { get; set; }
        public int DptParntID { get; set; }
        public string DptParntNo { get; set; }
        public string DptParntName { get; set; }
        public string DptMngr { get; set; }
        public string DptPhone { get; set; }
        public int LimitCount { get; set; }
        public int CompetenceGroupDID { get; set; }
        public int dgmid { get; set; }
        public string PermPeriod { get; set; }
        public int PermType { get; set; }
    }
}
