/*
 * Extends User with a UserOperatorName property marked DbField(false).
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    public class SysUser_Entity : User
    {
        [DbField(false)]
        public string UserOperatorName { get; set; }
    }
}
