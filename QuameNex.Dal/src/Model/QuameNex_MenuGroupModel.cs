/*
 * A QuameNex_MenuGroup row: MenuGroupName and MenuGroupEName, with an int SortNum and an int
 * Status.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_MenuGroup")]
    public class QuameNex_MenuGroupModel
    {
        public int KeyId { get; set; }
        public string MenuGroupName { get; set; }
        public string MenuGroupEName { get; set; }
        public int SortNum { get; set; }
        public int Status { get; set; }
    }
}
