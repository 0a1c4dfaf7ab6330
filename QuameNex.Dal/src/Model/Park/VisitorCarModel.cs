/*
 * Holds a visitor car for a ParkId with the visitor's name and phone, sign-in, start and end
 * times, an IsSended flag, the host EmpName and the visit reason.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_VisitorCar")]
    public class VisitorCarModel
    {
        public int Id { get; set; }
        public string ParkId { get; set; }
        public string CarNo { get; set; }
        public string VisitorName { get; set; }
        public string VisitorPhone { get; set; }
        public string SignTime { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool IsSended { get; set; }
        public string EmpName { get; set; }
        public string VisitReason { get; set; }
        /// <summary>
        /// ReleaseType and AllowOverHour are plain ints and AllowManyTimes is a bool; this class
        /// sets no limits on them.
        /// </summary>
        public int ReleaseType { get; set; }
        public bool AllowManyTimes { get; set; }
        public int AllowOverHour { get; set; }
    }
}
