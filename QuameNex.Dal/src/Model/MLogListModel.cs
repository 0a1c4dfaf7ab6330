/*
 * Holds a MeetNo, EmpNo and CardID with a non-nullable LogTime in m_LogList.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("m_LogList")]
    public class MLogListModel
    {
        public string MeetNo { get; set; }
        public string EmpNo { get; set; }
        public string CardID { get; set; }
        public DateTime LogTime { get; set; }
    }
}
