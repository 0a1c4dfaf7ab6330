/*
 * Holds monitor settings for one RoleID as ints: BatchRemoteDoor, RequestDoor,
 * RemoteConfirmationDoor, MapFunction and IsMonitor, none of them bool.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Sys_Roles_Monitor")]
    public class SysRolesMonitorModel
    {
        public int KeyId { get; set; }
        public int RoleID { get; set; }
        public int BatchRemoteDoor { get; set; }
        public int RequestDoor { get; set; }
        public int RemoteConfirmationDoor { get; set; }
        public int MapFunction { get; set; }
        public int IsMonitor { get; set; }
    }
}
