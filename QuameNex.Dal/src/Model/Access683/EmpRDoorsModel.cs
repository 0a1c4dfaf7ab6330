/*
 * Maps EmpRDoors rows linking an employee to a reader.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access683
{
    [TableName("EmpRDoors")]
    public class EmpRDoorsModel
    {
        public int EmpID { get; set; }
        public int ReaderID { get; set; }
    }
}
