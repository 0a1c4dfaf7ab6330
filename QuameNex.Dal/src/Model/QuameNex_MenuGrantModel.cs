/*
 * Stores RoleID, GroupID, MenuID and ButtonID for each KeyId. GrantAllModel has these same five
 * columns plus names.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_MenuGrant")]
    public class QuameNex_MenuGrantModel
    {
        public int KeyId { get; set; }
        public int RoleID { get; set; }
        public int GroupID { get; set; }
        public int MenuID { get; set; }
        public int ButtonID { get; set; }
    }
}
