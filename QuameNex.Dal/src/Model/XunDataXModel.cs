/*
 * Row class for table XundataX, with the same three string properties as XunDataModel.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("XundataX")]
    public class XunDataXModel
    {
        public string EmpName { get; set; }
        public string CardID { get; set; }
        public string state { get; set; }
    }
}
