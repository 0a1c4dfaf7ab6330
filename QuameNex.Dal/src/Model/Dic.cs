/*
 * Maps Sys_Dics entries. Each entry belongs to a category through CategoryId and can nest under
 * another entry through ParentId, with Sortnum for ordering.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Sys_Dics")]
    public class Dic
    {
        public int KeyId { get; set; }
        public int CategoryId { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
        public int Sortnum { get; set; }
        public int Status { get; set; }
        public int ParentId { get; set; }
        public string Remark { get; set; }
    }
}
