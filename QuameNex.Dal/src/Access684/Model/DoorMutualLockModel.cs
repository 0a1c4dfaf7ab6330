/*
 * Row of DoorMutualLock for one door of a device, with eight bool columns numbered Door1 to Door8.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 门互锁
    /// </summary>
    [TableName("DoorMutualLock")]
    public class DoorMutualLockModel
    {
        public int LockID { get; set; }
        public int DeviceID { get; set; }
        public int DoorNo { get; set; }
        public bool Door1 { get; set; }
        public bool Door2 { get; set; }
        public bool Door3 { get; set; }
        public bool Door4 { get; set; }
        public bool Door5 { get; set; }
        public bool Door6 { get; set; }
        public bool Door7 { get; set; }
        public bool Door8 { get; set; }
    }
}
