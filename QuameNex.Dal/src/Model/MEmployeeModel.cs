/*
 * Links a MeetNo to an EmpNo in m_Employee; both are strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("m_Employee")]
    public class MEmployeeModel
    {
        public string MeetNo { get; set; }
        public string EmpNo { get; set; }
    }
}
