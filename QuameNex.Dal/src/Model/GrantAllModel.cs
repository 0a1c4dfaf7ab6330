/*
 * Holds the same five int columns as QuameNex_MenuGrantModel and adds display names for the menu
 * and the button.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_MenuGrant")]
    public class GrantAllModel
    {
        public int KeyId { get; set; }
        public int RoleID { get; set; }
        public int GroupID { get; set; }
        public int MenuID { get; set; }
        public int ButtonID { get; set; }
        /// <summary>
        /// The four name properties carry DbField(false), which sets them apart from the five id
        /// properties, which have no attribute.
        /// </summary>
        [DbField(false)]
        public string MenuName { get; set; }
        [DbField(false)]
        public string MenuEName { get; set; }
        [DbField(false)]
        public string ButtonName { get; set; }
        [DbField(false)]
        public string ButtonEName { get; set; }
    }
}
