/*
 * A Print_Template row made of an ID, a Name and Content text.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Print_Template")]
    public class Print_Template
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
    }
}
