/*
 * Pairs a DoorNo with an int PortAddr; both default to 0 when unset.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    /// <summary>
    /// 门锁状态端口
    /// </summary>
    [TableName("LockStatusPort")]
    public class LockStatusPort
    {
        public int DoorNo { get; set; }
        public int PortAddr { get; set; }
    }
}
