/*
 * Maps an int FloorNo to a FloorName for a ContrlID, which is held as a string.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKDHDetail")]
    public class TKDHDetailModel
    {
        public int ID { get; set; }
        public string ContrlID { get; set; }
        public int FloorNo { get; set; }
        public string FloorName { get; set; }
    }
}
