/*
 * Active Directory organizational unit whose ReverseDN puts parents first, e.g. DN
 * "OU=Sales,OU=HQ,DC=corp" gives "DC=corp,OU=HQ,OU=Sales".
 */
using System.Linq;

namespace QuameNex.Model.AD
{
    /// <summary>
    /// 域活动目录的组织单位（OU）
    /// </summary>
    public class ADDepartment
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ParentName { get; set; }
        public string DN { get; set; }

        /// <summary>
        /// DN 各段倒序（上级在前），按它排序时上级 OU 排在下级之前
        /// </summary>
        public string ReverseDN
        {
            get { return string.Join(",", (DN ?? string.Empty).Split(',').Reverse()); }
        }
    }
}
