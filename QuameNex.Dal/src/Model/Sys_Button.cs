/*
 * A Sys_Buttons row: ButtonText, ButtonTag, Sortnum, IconCls and Remark for each KeyId, with no
 * logic.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Sys_Buttons")]
    public class Sys_Button
    {
        public int KeyId { get; set; }
        public string ButtonText { get; set; }
        public string ButtonTag { get; set; }
        public int Sortnum { get; set; }
        public string IconCls { get; set; }
        public string Remark { get; set; }
    }
}
