/*
 * Holds the ParkId, CarNo, StartTime, OldEndTime and NewEndTime, operator and time for
 * Park_EmpCarDelayLog; every field but ID is a string.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_EmpCarDelayLog")]
    public class EmpCarDelayLog
    {
        public int ID { get; set; }
        public string ParkId { get; set; }
        public string CarNo { get; set; }
        public string StartTime { get; set; }
        public string OldEndTime { get; set; }
        public string NewEndTime { get; set; }
        public string Operator { get; set; }
        public string OperateTime { get; set; }
    }
}
