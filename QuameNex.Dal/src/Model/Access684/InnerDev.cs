/*
 * Maps InnerDev rows: a named entry identified by InnerIndex within the device given by DeviceID.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 内部设备
    /// </summary>
    [TableName("InnerDev")]
    public class InnerDev
    {
        public int ID { get; set; }
        public int DeviceID { get; set; }
        public int InnerIndex { get; set; }
        public string Name { get; set; }
    }
}
