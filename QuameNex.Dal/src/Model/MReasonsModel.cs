/*
 * Holds a Reason and a Status, both strings, for one MeetNo and EmpNo pair in m_Reasons.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("m_Reasons")]
    public class MReasonsModel
    {
        public string MeetNo { get; set; }
        public string EmpNo { get; set; }
        public string Reason { get; set; }
        public string Status { get; set; }
    }
}
