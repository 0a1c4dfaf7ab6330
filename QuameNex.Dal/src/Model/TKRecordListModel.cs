/*
 * One TKRecordList event: card, department, employee name, device id and name, event type and
 * name. EventTime is a non-nullable DateTime, while DevID is a string.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("TKRecordList")]
    public class TKRecordListModel
    {
        public string CardID { get; set; }
        public string DptName { get; set; }
        public string EmpName { get; set; }
        public string DevID { get; set; }
        public string DevName { get; set; }
        public string EventType { get; set; }
        public DateTime EventTime { get; set; }
        public string EventName { get; set; }
    }
}
