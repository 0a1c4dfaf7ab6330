/*
 * A QuameNex_PatrolRoute row with ID, PR_Name, PR_Code and PR_Remark; every field but ID is a
 * string.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_PatrolRoute")]
    public class QuameNex_PatrolRouteModel
    {
        public int ID { get; set; }
        public string PR_Name { get; set; }
        public string PR_Code { get; set; }
        public string PR_Remark { get; set; }
    }
}
