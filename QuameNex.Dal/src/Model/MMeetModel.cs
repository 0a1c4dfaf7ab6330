/*
 * An m_Meet row: MeetID and MeetNo, title, Talker, address, start and end times, then CtrlID,
 * Readerno and Readername plus remarks.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("m_Meet")]
    public class MMeetModel
    {
        public int MeetID { get; set; }
        public string MeetNo { get; set; }
        public string MeetTitle { get; set; }
        public string Talker { get; set; }
        public string Addr { get; set; }
        /// <summary>
        /// Both times are non-nullable DateTime, and nothing here checks that EndTime comes after
        /// StartTime.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int CtrlID { get; set; }
        public int Readerno { get; set; }
        public string Readername { get; set; }
        public string Remarks { get; set; }
    }
}
