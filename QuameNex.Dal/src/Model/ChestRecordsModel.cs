/*
 * Maps ChestRecords rows: a device serial number and door number, INTime, OutTime and TimeOut as
 * strings, a DealStatus string and an IsEnd flag.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    /// <summary>
    /// 保险柜记录
    /// </summary>
    [TableName("ChestRecords")]
    public class ChestRecordsModel
    {
        public int ChestID { get; set; }
        public string DeviceSerialNumber { get; set; }
        public int DoorNo { get; set; }
        public string INTime { get; set; }
        public string OutTime { get; set; }
        public string TimeOut { get; set; }
        public string DealStatus { get; set; }
        public bool IsEnd { get; set; }
    }
}
