/*
 * Row class for vDeviceRecordS684, with the columns of vDeviceRecordH684 plus EmpNo,
 * OperatorState, Temperature and TemperatureState. Every property is text except the integer
 * IoType and the bool TemperatureState, so Temperature is a string and no time is parsed here.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    /// <summary>
    /// 门禁事件记录视图
    /// </summary>
    [TableName("vDeviceRecordS684")]
    public class vDeviceRecordS684Model
    {
        public string RecordStatusName { get; set; }
        public string EmpNo { get; set; }
        public string EmpName { get; set; }
        public string DptName { get; set; }
        public string CardID { get; set; }
        public string DeviceName { get; set; }
        public string DoorName { get; set; }
        public string RecordTime { get; set; }
        public string RecordTypeName { get; set; }
        public string EventName { get; set; }
        public string OperatorName { get; set; }
        public string OperatorTime { get; set; }
        public string OperatorState { get; set; }
        public int IoType { get; set; }
        public string Temperature { get; set; }
        public bool TemperatureState { get; set; }
        public string IDCard { get; set; }
        public string Phone { get; set; }
    }
}
