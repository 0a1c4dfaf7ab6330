/*
 * A named Content item tied to a TemplateID; Print_Template has the same ID, Name and Content
 * fields.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Print_ItemList")]
    public class Print_ItemList
    {
        public int ID { get; set; }
        public int TemplateID { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
    }
}
