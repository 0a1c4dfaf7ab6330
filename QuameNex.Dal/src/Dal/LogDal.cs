/*
 * Writes audit rows to Sys_Logs and optional field-level change rows to Sys_LogDetails, linking
 * each detail to the new log's identity value. The header insert returns that value in the same
 * batch, and the ID is then stamped on every detail row.
 */
using System;
using System.Collections.Generic;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;

namespace QuameNex.Dal
{
    /// <summary>
    /// 操作日志（Sys_Logs）及明细（Sys_LogDetails）
    /// </summary>
    public class LogDal : BaseRepository<LogModel>
    {
        public static LogDal Instance { get { return SingletonProvider<LogDal>.Instance; } }

        /// <summary>
        /// 插入日志（KeyId 为自增列，不写入），返回日志ID
        /// </summary>
        public new int Insert(LogModel log)
        {
            return AddLog(log, null, null);
        }

        /// <summary>
        /// 写一条日志及其明细（每项：字段名、字段说明、旧值、新值），返回日志ID
        /// </summary>
        public int AddLog(LogModel log, string remark, IEnumerable<string[]> details)
        {
            string sql = @"INSERT INTO Sys_Logs (UserId,BusinessName,OperationType,OperationTime,OperationIp,PrimaryKey,TableName,Remark)
VALUES (@UserId,@BusinessName,@OperationType,@OperationTime,@OperationIp,@PrimaryKey,@TableName,@Remark);SELECT CAST(SCOPE_IDENTITY() AS int)";
            // SCOPE_IDENTITY in the same batch returns the ID generated by this insert, not one
            // from another session or a trigger.
            int logId = Convert.ToInt32(_db.ExecuteScalar(sql, new
            {
                log.UserId, log.BusinessName, log.OperationType, log.OperationTime, log.OperationIp, log.PrimaryKey, log.TableName, Remark = remark
            }));
            if (details != null)
                foreach (var d in details)
                    _db.ExecuteNonQuery("INSERT INTO Sys_LogDetails (LogId,FieldName,FieldText,OldValue,NewValue) VALUES (@LogId,@FieldName,@FieldText,@OldValue,@NewValue)",
                        new { LogId = logId, FieldName = d[0], FieldText = d[1], OldValue = d[2], NewValue = d[3] });
            return logId;
        }
    }
}
