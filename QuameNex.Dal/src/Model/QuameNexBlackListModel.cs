using QuameNex.Common.Data;

namespace QuameNex.Model
{
    /// <summary>
    /// 黑名单
    /// </summary>
    [TableName("BlackList")]
    public class QuameNexBlackListModel : Access684.BlackListModel
    {
    }
}
