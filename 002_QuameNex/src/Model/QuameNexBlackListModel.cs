using QuameNex.Common.Data;

namespace QuameNex.Model
{
    /// <summary>
    /// 黑名单
    /// </summary>
    [TableName("QuameNex_BlackList")]
    public class QuameNexBlackListModel
    {
        public int Id { get; set; }
    }
}
