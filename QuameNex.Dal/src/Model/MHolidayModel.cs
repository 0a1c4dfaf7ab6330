/*
 * Holds the same MeetNo and EmpNo string pair as MEmployeeModel, tagged for m_Holiday instead.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("m_Holiday")]
    public class MHolidayModel
    {
        public string MeetNo { get; set; }
        public string EmpNo { get; set; }
    }
}
