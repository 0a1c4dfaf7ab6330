/*
 * Maps RightDown683 rows holding an employee's ID, number, card and Status, with CreateTime kept
 * as text, not DateTime.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access683
{
    [TableName("RightDown683")]
    public class RightDown683Model
    {
        public int EmpID { get; set; }
        public string EmpNo { get; set; }
        public string CardID { get; set; }
        public int Status { get; set; }
        public string CreateTime { get; set; }
    }
}
