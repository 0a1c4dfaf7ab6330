/*
 * One Sys_Navigations entry: title, tag, link URL, Sortnum, icon class, ParentID and IsVisible.
 * IsVisible defaults to false when unset.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Sys_Navigations")]
    public class Navigation
    {
        public int KeyId { get; set; }
        public string NavTitle { get; set; }
        public string NavTag { get; set; }
        public string Linkurl { get; set; }
        public int Sortnum { get; set; }
        public string iconCls { get; set; }
        public bool IsVisible { get; set; }
        public int ParentID { get; set; }
    }
}
