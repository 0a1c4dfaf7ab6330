/*
 * Row class for table VisitorSynchronize: a visitor ID, a card, a SynchronizeType string, the two
 * bool flags ISSynchronizeDT and ISSynchronizeDoor, PDTime as text, createTime as a DateTime, and
 * dgmID.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("VisitorSynchronize")]
    public class VisitorSynchronizeModel
    {
        public int VisitorID { get; set; }
        public string CardID { get; set; }
        public string SynchronizeType { get; set; }
        public bool ISSynchronizeDT { get; set; }
        public bool ISSynchronizeDoor { get; set; }
        public string PDTime { get; set; }
        public DateTime createTime { get; set; }
        public int dgmID { get; set; }
    }
}
