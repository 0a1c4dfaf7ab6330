/*
 * Row class for table QuameNex_VisitorReservationWeiXin. EmpID is a string here, unlike the
 * integer EmpID in the other visitor models, and ReservationTime is text while IsComing is an int.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Visitor
{
    [TableName("QuameNex_VisitorReservationWeiXin")]
    public class QuameNexVisitorReservationWeiXinModel
    {
        public int ID { get; set; }
        public string EmpID { get; set; }
        public string EmpName { get; set; }
        public string Phone { get; set; }
        public string IDCard { get; set; }
        public string ReservationTime { get; set; }
        public int IsComing { get; set; }
    }
}
