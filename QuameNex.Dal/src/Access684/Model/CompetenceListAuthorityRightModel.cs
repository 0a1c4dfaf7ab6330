using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 人员公共权限明细
    /// </summary>
    [TableName("CompetenceListAuthorityRight")]
    public class CompetenceListAuthorityRightModel
    {
        /// <summary>
        /// The key is a string here, unlike the int Id of the other CompetenceListAuthority tables.
        /// </summary>
        public string Id { get; set; }
        public int EmployeeRightId { get; set; }
        public int PermID { get; set; }
        public int CompetenceListAuthorityGroupId { get; set; }
    }
}
