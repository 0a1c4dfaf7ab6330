/*
 * Row class for table Xundata: EmpName, CardID and state, all strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Xundata")]
    public class XunDataModel
    {
        public string EmpName { get; set; }
        public string CardID { get; set; }
        public string state { get; set; }
    }
}
