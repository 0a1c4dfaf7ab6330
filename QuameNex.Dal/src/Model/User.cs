/*
 * Row class tagged with TableName for Sys_Users, one object per user account. Flags are bools, the
 * department and operator IDs and AllowLockCount are ints, and AddTime is a non-nullable DateTime.
 * MenusJson, ConfigJson and the other text fields are plain strings, and FGPhoto holds raw bytes.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("Sys_Users")]
    public class User
    {
        public int KeyId { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string PassSalt { get; set; }
        public string Email { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsDisabled { get; set; }
        public string TrueName { get; set; }
        public int DepartmentId { get; set; }
        public string Mobile { get; set; }
        public string QQ { get; set; }
        public string Remark { get; set; }
        public DateTime AddTime { get; set; }
        public string MenusJson { get; set; }
        public string ConfigJson { get; set; }
        public int UserOperatorID { get; set; }
        public int AllowLockCount { get; set; }
        public byte[] FGPhoto { get; set; }
        public string UserCardID { get; set; }
    }
}
