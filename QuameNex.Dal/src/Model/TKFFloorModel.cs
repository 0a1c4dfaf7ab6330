/*
 * Holds a FloorNo and a FloorName keyed by ID in TKFFloor.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKFFloor")]
    public class TKFFloorModel
    {
        public int ID { get; set; }
        public int FloorNo { get; set; }
        public string FloorName { get; set; }
    }
}
