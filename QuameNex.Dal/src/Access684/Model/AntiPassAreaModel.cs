/*
 * Row of AntiPassArea; GroupLinkID is a string while GroupID and GroupLevel are ints.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 区域反潜回
    /// </summary>
    [TableName("AntiPassArea")]
    public class AntiPassAreaModel
    {
        public int GroupID { get; set; }
        public string GroupLinkID { get; set; }
        public int GroupLevel { get; set; }
    }
}
