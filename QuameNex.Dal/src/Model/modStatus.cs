/*
 * A plain Code and Name pair; unlike the other models, it carries no TableName attribute.
 */
namespace QuameNex.Model
{
    /// <summary>
    /// 编码/名称
    /// </summary>
    public class modStatus
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
