/*
 * Describes one Park_ParkList car park: id, name, ukey, IP, an int State, lot counts, type,
 * address, manager, mobile, creator and time.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_ParkList")]
    public class ParkingModel
    {
        public string parkid { get; set; }
        public string park_name { get; set; }
        public string ukey { get; set; }
        public string IP { get; set; }
        public int State { get; set; }
        public int total_lots { get; set; }
        /// <summary>
        /// total_lots and empty_lots are separate ints, with no check that empty_lots stays within
        /// total_lots.
        /// </summary>
        public int empty_lots { get; set; }
        public int park_type { get; set; }
        public string park_address { get; set; }
        public string park_manager { get; set; }
        public string mobile { get; set; }
        public string Creator { get; set; }
        public string CreateTime { get; set; }
        /// <summary>
        /// Picture holds raw image bytes and stays null when unset.
        /// </summary>
        public byte[] Picture { get; set; }
    }
}
