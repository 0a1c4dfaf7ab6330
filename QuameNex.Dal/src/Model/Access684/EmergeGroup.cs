/*
 * Maps EmergeGroup rows, each an ID and a group name.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 紧急分组
    /// </summary>
    [TableName("EmergeGroup")]
    public class EmergeGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
