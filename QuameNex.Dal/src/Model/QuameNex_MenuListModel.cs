/*
 * A QuameNex_MenuList row: GroupID, MenuName and MenuEName, SortNum and an int Status. GroupID has
 * the same name as the field in the grant models.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_MenuList")]
    public class QuameNex_MenuListModel
    {
        public int KeyId { get; set; }
        public int GroupID { get; set; }
        public string MenuName { get; set; }
        public string MenuEName { get; set; }
        public int SortNum { get; set; }
        public int Status { get; set; }
    }
}
