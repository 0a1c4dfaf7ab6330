/*
 * Pairs a PhoneNum string with a DoorID int, keyed by ID.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Sys_PhoneDoors")]
    public class SysPhoneDoorsModel
    {
        public int ID { get; set; }
        public string PhoneNum { get; set; }
        public int DoorID { get; set; }
    }
}
