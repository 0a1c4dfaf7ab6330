/*
 * A Sys_Roles row: KeyId, RoleOperatorID, RoleName, IsDefault, Remark and Sortnum.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Sys_Roles")]
    public class Role
    {
        public int KeyId { get; set; }
        public int RoleOperatorID { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// IsDefault is an int, not a bool, so it defaults to 0.
        /// </summary>
        public int IsDefault { get; set; }
        public string Remark { get; set; }
        public int Sortnum { get; set; }
    }
}
