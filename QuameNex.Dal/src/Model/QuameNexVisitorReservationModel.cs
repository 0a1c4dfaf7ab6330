/*
 * Holds one visitor reservation. It covers the visitor's identity, contact and department, car,
 * end time, party size and carried items. It also holds the host's department, name, phones and
 * address, plus who booked it and when.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_VisitorReservation")]
    public class QuameNexVisitorReservationModel
    {
        public int ID { get; set; }
        /// <summary>
        /// EmpID is a string here, unlike the int EmpID in the Employee models.
        /// </summary>
        public string EmpID { get; set; }
        public string EmpName { get; set; }
        public string Sex { get; set; }
        public string IDCard { get; set; }
        public string Workaddr { get; set; }
        public string Phone { get; set; }
        public string DptName { get; set; }
        public string Remarks { get; set; }
        public string CarNo { get; set; }
        public string EndTime { get; set; }
        /// <summary>
        /// Pnum and IsComing are ints, so both default to 0; IsComing is not a bool.
        /// </summary>
        public int Pnum { get; set; }
        public string Carriedby { get; set; }
        public string AccessDepartment { get; set; }
        public string AccessPerson { get; set; }
        public string AccessPhone { get; set; }
        public string AccessTel { get; set; }
        public string AccessAddr { get; set; }
        /// <summary>
        /// ReservationTime, like EndTime, is a string, so its format rests on whoever writes it.
        /// </summary>
        public string ReservationTime { get; set; }
        public string ReservationUser { get; set; }
        public string CardType { get; set; }
        public int IsComing { get; set; }
    }
}
