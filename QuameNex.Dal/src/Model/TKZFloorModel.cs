/*
 * Row class tagged for table TKZFloor: an integer ID, a floor number and a floor name.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKZFloor")]
    public class TKZFloorModel
    {
        public int ID { get; set; }
        public int FloorNo { get; set; }
        public string FloorName { get; set; }
    }
}
