/*
 * Maps Sys_DicCategory, the categories that Dic rows reference by KeyId through their CategoryId.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Sys_DicCategory")]
    public class DicCategory
    {
        public int KeyId { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public int Sortnum { get; set; }
        public string Remark { get; set; }
    }
}
