using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 公共权限日志
    /// </summary>
    [TableName("CompetenceListAuthorityLog")]
    public class CompetenceListAuthorityLogModel
    {
        public int Id { get; set; }
    }
}
