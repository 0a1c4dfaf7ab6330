/*
 * Holds one boolean flag per employee card slot, CardID through CardID4.
 */
namespace QuameNex.Model
{
    public class CardEnableStatus
    {
        public bool IsCardID1 { get; set; }
        public bool IsCardID2 { get; set; }
        public bool IsCardID3 { get; set; }
        public bool IsCardID4 { get; set; }
    }
}
