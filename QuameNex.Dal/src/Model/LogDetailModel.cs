/*
 * Holds one field change for Sys_LogDetails: FieldName and FieldText with OldValue and NewValue as
 * strings, plus LogId and Remark.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Sys_LogDetails")]
    public class LogDetailModel
    {
        public int KeyId { get; set; }
        public int LogId { get; set; }
        public string FieldName { get; set; }
        public string FieldText { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string Remark { get; set; }
    }
}
