/*
 * Row of CompetenceListAuthorityGroup. A group points to another group through ParentId, and
 * IsSingleDoor is a bool column.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 公共权限组
    /// </summary>
    [TableName("CompetenceListAuthorityGroup")]
    public class CompetenceListAuthorityGroupModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsSingleDoor { get; set; }
        public int ParentId { get; set; }
    }
}
