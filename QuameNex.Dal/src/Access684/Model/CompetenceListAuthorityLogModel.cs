/*
 * Row of CompetenceListAuthorityLog holding free-text Content with creator id and time, kept apart
 * from the Sys_Logs entries that LogBll writes.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 公共权限日志
    /// </summary>
    [TableName("CompetenceListAuthorityLog")]
    public class CompetenceListAuthorityLogModel
    {
        public int Id { get; set; }
        public string Content { get; set; }
        public int CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
