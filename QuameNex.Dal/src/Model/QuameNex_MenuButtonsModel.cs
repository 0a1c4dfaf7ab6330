/*
 * Joins a MenuId to a ButtonId, one pair for each KeyId row.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_MenuButtons")]
    public class QuameNex_MenuButtonsModel
    {
        public int KeyId { get; set; }
        public int MenuId { get; set; }
        public int ButtonId { get; set; }
    }
}
