/*
 * Row of DeviceRecordH, holding the same columns as DeviceRecordSModel except its two temperature
 * fields. Record and operator times are strings, not DateTime.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 门禁历史事件记录
    /// </summary>
    [TableName("DeviceRecordH")]
    public class DeviceRecordHModel
    {
        public int RecordID { get; set; }
        public string DeviceSerialNumber { get; set; }
        public int DeviceRecNo { get; set; }
        public int DoorNo { get; set; }
        /// <summary>
        /// Spelled CardID and EmpID here but Cardid and Empid in DeviceRecordSModel, so a
        /// case-sensitive copy by property name will not pair them.
        /// </summary>
        public string CardID { get; set; }
        public int EmpID { get; set; }
        public string EmpName { get; set; }
        public string DptName { get; set; }
        public string RecordTime { get; set; }
        public int EventType { get; set; }
        public string EventName { get; set; }
        public int RecordType { get; set; }
        public int FunctionType { get; set; }
        public int IoType { get; set; }
        public string OperatorName { get; set; }
        public string OperatorState { get; set; }
        public string OperatorTime { get; set; }
        public string OperatorIP { get; set; }
        public string OpenDoorReason { get; set; }
        public string PName1 { get; set; }
        public string PName2 { get; set; }
        public string VName1 { get; set; }
        public string VName2 { get; set; }
    }
}
