/*
 * Row of AntiPassback tying a group to a device reader and a Direction string, with creator id and
 * creation time.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 反潜回
    /// </summary>
    [TableName("AntiPassback")]
    public class AntiPassbackModel
    {
        public int ID { get; set; }
        public int GroupID { get; set; }
        public int DeviceID { get; set; }
        public int ReaderID { get; set; }
        public string Direction { get; set; }
        public int CreateBy { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime CreateDate { get; set; }
    }
}
