/*
 * Maps TimeInterval rows: a TimeStart–TimeEnd window for one device door, with Category and
 * SortOrder. The times are strings, while CreateDate is a DateTime stored with the creator's ID.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 门时间段
    /// </summary>
    [TableName("TimeInterval")]
    public class TimeIntervalModel
    {
        public int ID { get; set; }
        public int DeviceID { get; set; }
        public int DoorNo { get; set; }
        public int Category { get; set; }
        public int SortOrder { get; set; }
        public string TimeStart { get; set; }
        public string TimeEnd { get; set; }
        public int CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
