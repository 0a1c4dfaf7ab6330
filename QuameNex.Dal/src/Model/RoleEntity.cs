/*
 * Extends Role with RoleOperatorName, which is marked DbField(false) unlike Role's own properties.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    public class RoleEntity : Role
    {
        [DbField(false)]
        public string RoleOperatorName { get; set; }
    }
}
