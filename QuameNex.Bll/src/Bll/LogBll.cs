/*
 * Records entity changes by reflection. LogBll<T> turns each public simple-typed property into a
 * detail row of name, caption, old value and new value, and keeps only the rows that matter for
 * the operation. It hands them to OperateLogBll.Write, which adds the user, time and client IP and
 * stores the entry through LogDal. Table name, business name and key value come from the
 * attributes and properties of T. Logging failures are caught and sent to the error log, so
 * callers never see them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Dal;
using QuameNex.Model;

namespace QuameNex.Bll
{
    /// <summary>
    /// 实体变更的操作日志：新增/修改/删除各写一条 Sys_Logs 及逐字段的 Sys_LogDetails
    /// </summary>
    public class LogBll<T> where T : class
    {
        /// <summary>
        /// Names skipped by Fields, compared case-insensitively; entries stay for the lifetime of
        /// this instance.
        /// </summary>
        private readonly HashSet<string> _ignore = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns this for chaining, e.g. new
        /// LogBll&lt;X&gt;().IgnoreFields("Remark").UpdateLog(a, b).
        /// </summary>
        public LogBll<T> IgnoreFields(params string[] fields)
        {
            foreach (var f in fields) _ignore.Add(f);
            return this;
        }

        public void AddLog(T model, string businessName, string primaryKey = null)
        {
            if (model == null) return;
            // Each detail is [property name, caption, old value, new value]; an add keeps only
            // properties whose new value is non-empty.
            Write(OperationType.Add, businessName, model, primaryKey,
                Fields().Select(p => new[] { p.Name, Text(p), "", Value(p, model) }).Where(d => d[3] != ""));
        }

        public void UpdateLog(T oldModel, T newModel, string primaryKey = null)
        {
            if (newModel == null) return;
            // Values are compared as formatted strings. A null old model therefore records every
            // non-empty new value, and DateTimes that differ by less than one second count as
            // equal. The key value is read from newModel.
            Write(OperationType.Update, null, newModel, primaryKey,
                Fields().Select(p => new[] { p.Name, Text(p), oldModel == null ? "" : Value(p, oldModel), Value(p, newModel) }).Where(d => d[2] != d[3]));
        }

        public void DeleteLog(T oldModel, string primaryKey = null)
        {
            if (oldModel == null) return;
            // A delete keeps only properties that had a non-empty value.
            Write(OperationType.Delete, null, oldModel, primaryKey,
                Fields().Select(p => new[] { p.Name, Text(p), Value(p, oldModel), "" }).Where(d => d[2] != ""));
        }

        private void Write(OperationType type, string businessName, T model, string primaryKey, IEnumerable<string[]> details)
        {
            Type t = typeof(T);
            if (string.IsNullOrEmpty(businessName))
                businessName = t.GetCustomAttribute<DescriptionAttribute>()?.Description ?? t.Name;
            // The key property is the given name, or "KeyId" when none is given, matched
            // case-insensitively. Failing that it is the first property reflection returns, and
            // with no properties at all the key is "".
            PropertyInfo key = t.GetProperty(primaryKey ?? "KeyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? t.GetProperties().FirstOrDefault();
            string table = t.GetCustomAttribute<TableNameAttribute>()?.Name ?? t.Name;
            // details is still a lazy query at this point. OperateLogBll.Write enumerates it
            // inside its try, so reflection errors while reading values are caught there too.
            OperateLogBll.Write(businessName, type, table, key == null ? "" : Value(key, model), null, details);
        }

        private IEnumerable<PropertyInfo> Fields()
        {
            // Leaves out indexers, ignored names, properties whose DbFieldAttribute reports
            // IsDbField as false, and non-simple types.
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                && !_ignore.Contains(p.Name) && p.GetCustomAttribute<DbFieldAttribute>()?.IsDbField != false && IsSimple(p.PropertyType));
        }

        private static bool IsSimple(Type type)
        {
            // Nullable wrappers are unwrapped, so int? and DateTime? count as simple.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        private static string Text(PropertyInfo p)
        {
            return p.GetCustomAttribute<DescriptionAttribute>()?.Description ?? p.Name;
        }

        private static string Value(PropertyInfo p, object model)
        {
            object v = p.GetValue(model);
            // null becomes "", a DateTime is rendered to whole seconds as yyyy-MM-dd HH:mm:ss, and
            // anything else uses ToString.
            return v == null ? "" : v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : v.ToString();
        }
    }

    /// <summary>
    /// 操作日志：业务名称 + 操作内容
    /// </summary>
    public static class OperateLogBll
    {
        public static void Log(string businessName, string content, OperationType type)
        {
            // Free-text entry with no table, no key and no details; the content is passed in as
            // the remark.
            Write(businessName, type, "", "", content, null);
        }

        internal static void Write(string businessName, OperationType type, string table, string primaryKey, string remark, IEnumerable<string[]> details)
        {
            try
            {
                // UserId is 0 when nobody is logged in, and the operation time is local time.
                var log = new LogModel
                {
                    UserId = LoginUtil._user == null ? 0 : LoginUtil._user.KeyId,
                    BusinessName = businessName,
                    OperationType = (int)type,
                    OperationTime = DateTime.Now,
                    OperationIp = PublicMethod.GetClientIP(),
                    PrimaryKey = primaryKey,
                    TableName = table
                };
                LogDal.Instance.AddLog(log, remark, details == null ? null : details.ToList());
            }
            catch (Exception ex)
            {
                // 日志失败不影响业务操作
                LogHelper.logger.Error(ex);
            }
        }
    }
}
