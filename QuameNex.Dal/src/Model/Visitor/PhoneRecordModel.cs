/*
 * Row class for table PhoneRecord linking an EmpID to a phone number, with CreateDate kept as
 * text.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Visitor
{
    [TableName("PhoneRecord")]
    public class PhoneRecordModel
    {
        public int ID { get; set; }
        public int EmpID { get; set; }
        public string Phone { get; set; }
        public string CreateDate { get; set; }
    }
}
