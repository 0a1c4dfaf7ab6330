/*
 * Maps DDriveList rows, exposing only the DriveID column.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access683
{
    [TableName("DDriveList")]
    public class Device
    {
        public int DriveID { get; set; }
    }
}
