/*
 * Row class for table Employee_OAuth: a string Id, an integer EmpID, the WeXinOAuth text and an
 * integer Audit.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Visitor
{
    [TableName("Employee_OAuth")]
    public class Employee_OAuthModel
    {
        public string Id { get; set; }
        public int EmpID { get; set; }
        public string WeXinOAuth { get; set; }
        public int Audit { get; set; }
    }
}
