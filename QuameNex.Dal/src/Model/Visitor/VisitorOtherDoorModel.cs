/*
 * Row class for table Visitor_OtherDoors, one pair of VisitorID and DoorID per row.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Visitor
{
    [TableName("Visitor_OtherDoors")]
    public class VisitorOtherDoorModel
    {
        public int VisitorID { get; set; }
        public int DoorID { get; set; }
    }
}
