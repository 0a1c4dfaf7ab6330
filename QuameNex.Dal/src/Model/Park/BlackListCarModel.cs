/*
 * Records a blacklisted car for a ParkId: plate, owner name and phone, a start and end time, when
 * and why it was added, an IsSended flag and the operator. Every time field is a string, so its
 * format and ordering rest on the caller.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_BlackListCar")]
    public class BlackListCarModel
    {
        public int Id { get; set; }
        public string ParkId { get; set; }
        public string CarNo { get; set; }
        public string OwnerName { get; set; }
        public string OwnerPhone { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string DefriendTime { get; set; }
        public string DefriendReason { get; set; }
        public bool IsSended { get; set; }
        public string Operator { get; set; }
    }
}
