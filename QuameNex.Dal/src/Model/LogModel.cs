/*
 * One Sys_Logs row: UserId, business and table names, an int OperationType, its time and IP, and
 * the affected PrimaryKey. PrimaryKey is a string, so a key of any type is stored as text.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("Sys_Logs")]
    public class LogModel
    {
        public int KeyId { get; set; }
        public int UserId { get; set; }
        public string BusinessName { get; set; }
        public int OperationType { get; set; }
        public DateTime OperationTime { get; set; }
        public string OperationIp { get; set; }
        public string PrimaryKey { get; set; }
        public string TableName { get; set; }
    }
}
