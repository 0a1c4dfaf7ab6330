/*
 * SQL Server access over System.Data.SqlClient: DataBaseCom holds one shared instance built from
 * the "QuameNex" connection string, and SqlServerDatabase runs text commands, maps result tables
 * onto objects by property name, and generates SELECT, COUNT, INSERT and UPDATE statements from
 * entity types by reflection. Methods built on Run open a fresh connection per call and close it
 * on return, so temp tables and transactions do not outlive one call; the overloads taking an
 * SqlConnection run on the caller's open connection instead. Parameters come from an object's
 * properties, matched to the @names found in the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace QuameNex.Common.Data
{
    /// <summary>
    /// 数据库访问入口
    /// </summary>
    public class DataBaseCom
    {
        /// <summary>
        /// The ?. makes a missing connection string entry yield null here instead of throwing while
        /// the type initializes.
        /// </summary>
        public static SqlServerDatabase _db = new SqlServerDatabase(ConfigurationManager.ConnectionStrings["QuameNex"]?.ConnectionString);
    }
}

namespace QuameNex
{
    using QuameNex.Common.Data;

    /// <summary>
    /// SQL Server 数据库操作（System.Data.SqlClient）
    /// </summary>
    public class SqlServerDatabase
    {
        public string ConnectionString { get; set; }

        public SqlServerDatabase(string connectionString) { ConnectionString = connectionString; }

        /// <summary>
        /// 新连接（未打开）
        /// </summary>
        public SqlConnection GetConnection()
        {
            // The caller owns the returned connection and must open and dispose it.
            return new SqlConnection(ConnectionString);
        }

        #region 执行SQL

        public int ExecuteNonQuery(string sql, object param = null)
        {
            return Run(sql, param, cmd => cmd.ExecuteNonQuery());
        }

        public int ExecuteNonQuery(string sql, SqlConnection conn)
        {
            // A null connection falls back to the open-per-call path; a given connection must
            // already be open, as this overload does not open it.
            if (conn == null) return ExecuteNonQuery(sql, (object)null);
            using (var cmd = new SqlCommand(sql, conn))
                return cmd.ExecuteNonQuery();
        }

        public object ExecuteScalar(string sql, object param = null)
        {
            return Run(sql, param, cmd => cmd.ExecuteScalar());
        }

        /// <summary>
        /// 第一行第一列的值（字符串），无结果为空串
        /// </summary>
        public string ExecuteFiledValue(string sql, object param = null)
        {
            object o = ExecuteScalar(sql, param);
            // No row (null) and SQL NULL (DBNull) both become the empty string.
            return o == null || o == DBNull.Value ? string.Empty : o.ToString();
        }

        public DataTable ExecuteDataTable(string sql, object param = null)
        {
            // An empty DataTable instead of null when the batch returns no result set.
            return ExecuteDataSet(sql, param).Tables.Cast<DataTable>().FirstOrDefault() ?? new DataTable();
        }

        /// <summary>
        /// 在已打开的连接上查询（临时表在该连接上）
        /// </summary>
        public DataTable ExecuteDataTable(SqlConnection conn, string sql, object param)
        {
            // SqlDataAdapter.Fill opens and closes a closed connection itself, which would drop
            // temp tables created on it, so pass an open connection.
            var dt = new DataTable();
            using (var cmd = new SqlCommand(sql, conn))
            using (var da = new SqlDataAdapter(cmd))
            {
                AddParameters(cmd, param);
                da.Fill(dt);
            }
            return dt;
        }

        public DataSet ExecuteDataSet(string sql, object param = null)
        {
            return Run(sql, param, cmd =>
            {
                var ds = new DataSet();
                using (var da = new SqlDataAdapter(cmd)) da.Fill(ds);
                return ds;
            });
        }

        public DataRow ExecuteDataRow(string sql, object param = null)
        {
            DataTable dt = ExecuteDataTable(sql, param);
            // Null, not an exception, when no row comes back.
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        public IEnumerable<T> ExecuteReader<T>(string sql, object param = null)
        {
            // The whole result is buffered into a DataTable before mapping, so the list is
            // complete and the connection already closed when it returns.
            return ToList<T>(ExecuteDataTable(sql, param));
        }

        public IEnumerable<T> ExecuteReader<T>(SqlConnection conn, string sql, object param)
        {
            return ToList<T>(ExecuteDataTable(conn, sql, param));
        }

        /// <summary>
        /// Parameters are bound before Open, so a mapping error throws without opening a
        /// connection; the using blocks dispose command and connection even when action throws.
        /// </summary>
        private TResult Run<TResult>(string sql, object param, Func<SqlCommand, TResult> action)
        {
            using (var conn = GetConnection())
            using (var cmd = new SqlCommand(sql, conn))
            {
                AddParameters(cmd, param);
                conn.Open();
                return action(cmd);
            }
        }

        /// <summary>
        /// 匿名对象/实体的属性 -> SQL 中出现的 @参数
        /// </summary>
        private static void AddParameters(SqlCommand cmd, object param)
        {
            // Null means no parameters; a ready list of SqlParameter is added as is, skipping name
            // matching.
            if (param == null) return;
            if (param is IEnumerable<SqlParameter> ps)
            {
                cmd.Parameters.AddRange(ps.ToArray());
                return;
            }
            // Only properties whose names appear as @name in the SQL become parameters, compared
            // case-insensitively, so extra properties are ignored; e.g. "WHERE [WeekID]=@WeekID"
            // with new { WeekID = 2, Remark = "x" } adds only @WeekID = 2.
            var names = new HashSet<string>(Regex.Matches(cmd.CommandText, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value), StringComparer.OrdinalIgnoreCase);
            foreach (var p in param.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because GetValue would need index arguments.
                if (p.GetIndexParameters().Length > 0 || !names.Contains(p.Name)) continue;
                cmd.Parameters.Add(ToParameter(p.Name, p.PropertyType, p.GetValue(param)));
            }
        }

        private static SqlParameter ToParameter(string name, Type type, object value)
        {
            // Null becomes DBNull so the command sends SQL NULL rather than treating the parameter
            // as not supplied.
            var sp = new SqlParameter("@" + name, value ?? DBNull.Value);
            // Nullable types are unwrapped so DateTime? gets the same handling as DateTime; enums
            // are sent as their int value and a null string is typed NVarChar.
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(DateTime))
            {
                sp.SqlDbType = SqlDbType.DateTime;
                // Values below the SQL datetime minimum, such as the DateTime.MinValue that
                // ConvertHelper.ToDateTime returns on failure, are stored as NULL instead of
                // raising an out-of-range error.
                if (value != null && (DateTime)value < (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue) sp.Value = DBNull.Value;
            }
            else if (t == typeof(byte[])) sp.SqlDbType = SqlDbType.VarBinary;
            else if (t.IsEnum && value != null) sp.Value = Convert.ToInt32(value);
            else if (value == null && t == typeof(string)) sp.SqlDbType = SqlDbType.NVarChar;
            return sp;
        }

        #endregion

        #region 实体操作

        public static string TableName(Type t)
        {
            // Without [TableName] the class name itself is the table name.
            var attr = t.GetCustomAttribute<TableNameAttribute>();
            return attr != null ? attr.Name : t.Name;
        }

        /// <summary>
        /// 可写入数据库的属性（排除 [DbField(false)]）
        /// </summary>
        public static List<PropertyInfo> DbProperties(Type t)
        {
            // Requires both getter and setter, so get-only computed properties never reach INSERT
            // or UPDATE column lists.
            return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => p.GetCustomAttribute<DbFieldAttribute>()?.IsDbField ?? true).ToList();
        }

        private static string Where(object where)
        {
            if (where == null) return string.Empty;
            if (where is string s) return s;
            // Each property of an object filter becomes " AND [Name]=@Name", which AddParameters
            // later binds from the same object; e.g. new { WeekID = 2, WeekDay = 1 } gives " AND
            // [WeekID]=@WeekID AND [WeekDay]=@WeekDay". A string comes back verbatim.
            return string.Concat(where.GetType().GetProperties().Select(p => string.Format(" AND [{0}]=@{0}", p.Name)));
        }

        public IEnumerable<T> GetAll<T>(string where = null)
        {
            return GetWhere<T>(where);
        }

        public IEnumerable<T> GetWhere<T>(object where)
        {
            // A string filter is passed with no parameter object, so any @name in it stays
            // unbound; an object filter supplies both the SQL and the values.
            return ExecuteReader<T>(string.Format("SELECT * FROM [{0}] WHERE 1=1 {1}", TableName(typeof(T)), Where(where)), where is string ? null : where);
        }

        public int CountWhere<T>(object where)
        {
            // COUNT(1) always returns one row, so Convert.ToInt32 receives a number.
            return Convert.ToInt32(ExecuteScalar(string.Format("SELECT COUNT(1) FROM [{0}] WHERE 1=1 {1}", TableName(typeof(T)), Where(where)), where is string ? null : where));
        }

        public int DeleteWhere<T>(string where)
        {
            // With a null or empty where, WHERE 1=1 matches and deletes every row of the table.
            return ExecuteNonQuery(string.Format("DELETE FROM [{0}] WHERE 1=1 {1}", TableName(typeof(T)), where));
        }

        /// <summary>
        /// 插入（不含自增列 key），返回新的自增值
        /// </summary>
        public int InsertIdentityBy<T>(T model, string key)
        {
            // The key column is left out of both lists so the database assigns it; the name
            // comparison ignores case.
            var props = DbProperties(typeof(T)).Where(p => !p.Name.Equals(key, StringComparison.OrdinalIgnoreCase)).ToList();
            string sql = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2}); SELECT CAST(SCOPE_IDENTITY() AS int)", TableName(typeof(T)),
                string.Join(",", props.Select(p => "[" + p.Name + "]")), string.Join(",", props.Select(p => "@" + p.Name)));
            // Run gets no parameter object; parameters come from the model's values for exactly
            // the listed properties.
            object ret = Run(sql, null, cmd => { AddModel(cmd, model, props); return cmd.ExecuteScalar(); });
            // SCOPE_IDENTITY is NULL when the table has no identity column, and that becomes 0
            // here.
            int id = ret == null || ret == DBNull.Value ? 0 : Convert.ToInt32(ret);
            var keyProp = typeof(T).GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // The id is written back only when the key property is a writable int; e.g. inserting
            // a WeekModel with WeekID 0 that receives identity 15 returns 15 and sets WeekID to
            // 15.
            if (keyProp != null && keyProp.CanWrite && keyProp.PropertyType == typeof(int)) keyProp.SetValue(model, id);
            return id;
        }

        /// <summary>
        /// 插入全部字段（主键由调用方给定）
        /// </summary>
        public int InsertNoIdentity<T>(T model)
        {
            var props = DbProperties(typeof(T));
            string sql = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", TableName(typeof(T)),
                string.Join(",", props.Select(p => "[" + p.Name + "]")), string.Join(",", props.Select(p => "@" + p.Name)));
            // Returns the affected row count, not an id; the caller's key value is inserted like
            // any other column.
            return Run(sql, null, cmd => { AddModel(cmd, model, props); return cmd.ExecuteNonQuery(); });
        }

        /// <summary>
        /// 按 key 更新（key 为空时取第一个属性）
        /// </summary>
        public int Update<T>(T model, string key = null, string value = null)
        {
            var all = DbProperties(typeof(T));
            // An explicit key that matches no database property leaves keyProp null: every
            // property then goes into SET and the row is located only by value.
            var keyProp = key == null ? all.First() : all.FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
            // Adopts the property's own casing for the column name in WHERE.
            key = keyProp != null ? keyProp.Name : key;
            var props = all.Where(p => p != keyProp).ToList();
            // The key parameter is named @__key so it cannot clash with the parameter a same-named
            // property would get.
            string sql = string.Format("UPDATE [{0}] SET {1} WHERE [{2}]=@__key", TableName(typeof(T)),
                string.Join(",", props.Select(p => "[" + p.Name + "]=@" + p.Name)), key);
            // When value is given it picks the row instead of the model's key value; the key
            // column itself is never in SET.
            object keyValue = value ?? keyProp?.GetValue(model);
            return Run(sql, null, cmd =>
            {
                AddModel(cmd, model, props);
                cmd.Parameters.AddWithValue("@__key", keyValue ?? DBNull.Value);
                return cmd.ExecuteNonQuery();
            });
        }

        private static void AddModel(SqlCommand cmd, object model, IEnumerable<PropertyInfo> props)
        {
            foreach (var p in props) cmd.Parameters.Add(ToParameter(p.Name, p.PropertyType, p.GetValue(model)));
        }

        /// <summary>
        /// 分页（ROW_NUMBER）
        /// </summary>
        public DataTable GetPageTable(string sql, int pageIndex, int pageSize, string orderField, string orderType)
        {
            // Example: pageIndex 3 with pageSize 20 keeps RowNumber 41 to 60 and adds a RowNumber
            // column; sql becomes a derived table, so SQL Server rejects an ORDER BY inside it
            // unless TOP is used.
            string page = string.Format("WITH CTE AS (SELECT *, ROW_NUMBER() OVER(ORDER BY {1} {2}) AS RowNumber FROM ({0}) AS T) SELECT * FROM CTE WHERE RowNumber BETWEEN {3} AND {4}",
                sql, orderField, orderType, (pageIndex - 1) * pageSize + 1, pageIndex * pageSize);
            return ExecuteDataTable(page);
        }

        /// <summary>
        /// 存储过程 ProcCustomPage 分页
        /// </summary>
        public DataTable GetPageWithSp(ProcCustomPage pp, out int recordCount)
        {
            using (var conn = GetConnection())
            using (var cmd = new SqlCommand("ProcCustomPage", conn) { CommandType = CommandType.StoredProcedure })
            {
                cmd.Parameters.AddWithValue("@TableName", pp.TableName);
                cmd.Parameters.AddWithValue("@Fields", pp.Fields ?? "*");
                cmd.Parameters.AddWithValue("@OrderField", pp.OrderField ?? "");
                cmd.Parameters.AddWithValue("@OrderType", pp.OrderType ?? "asc");
                cmd.Parameters.AddWithValue("@WhereString", pp.WhereString ?? "");
                cmd.Parameters.AddWithValue("@PageIndex", pp.PageIndex);
                cmd.Parameters.AddWithValue("@PageSize", pp.PageSize);
                // Output parameter for the total number of matching rows across all pages.
                var total = cmd.Parameters.Add("@RecordCount", SqlDbType.Int);
                total.Direction = ParameterDirection.Output;
                var dt = new DataTable();
                conn.Open();
                using (var da = new SqlDataAdapter(cmd)) da.Fill(dt);
                // Output values are readable only after the reader closes, which Fill has done by
                // now; a NULL total becomes 0.
                recordCount = total.Value == DBNull.Value ? 0 : Convert.ToInt32(total.Value);
                return dt;
            }
        }

        /// <summary>
        /// DataTable -> 实体（列名与属性名不区分大小写）
        /// </summary>
        public static List<T> ToList<T>(DataTable dt)
        {
            var list = new List<T>();
            // For value types and strings each row yields its first column, e.g. SELECT WeekID
            // FROM Week into a List<int>.
            if (typeof(T).IsValueType || typeof(T) == typeof(string))
            {
                foreach (DataRow row in dt.Rows) list.Add((T)ChangeType(row[0], typeof(T)));
                return list;
            }
            // Columns are matched to properties once, case-insensitively, before the row loop;
            // properties without a column keep their defaults and extra columns are ignored.
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                .Select(p => new { p, col = dt.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName.Equals(p.Name, StringComparison.OrdinalIgnoreCase)) })
                .Where(x => x.col != null).ToList();
            foreach (DataRow row in dt.Rows)
            {
                // T needs a public parameterless constructor.
                T item = Activator.CreateInstance<T>();
                // DBNull cells are skipped, so the property keeps its initializer value, such as
                // "" for the finger code slots.
                foreach (var x in props)
                    if (row[x.col] != DBNull.Value) x.p.SetValue(item, ChangeType(row[x.col], x.p.PropertyType));
                list.Add(item);
            }
            return list;
        }

        private static object ChangeType(object value, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            // Null gives the default for non-nullable value types (0, false) and null otherwise.
            if (value == null || value == DBNull.Value) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (t.IsInstanceOfType(value)) return value;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt32(value));
            if (t == typeof(Guid)) return Guid.Parse(value.ToString());
            // A string becomes true only for "1" or a case-insensitive "true"; anything else is
            // false.
            if (t == typeof(bool) && value is string b) return b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase);
            // Dates read into string properties are formatted as year-month-day
            // hour:minute:second.
            if (t == typeof(string)) return value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : value.ToString();
            // Everything else goes through Convert.ChangeType, which throws on incompatible values
            // such as non-numeric text into an int property.
            return Convert.ChangeType(value, t);
        }

        #endregion
    }

    /// <summary>
    /// QuameNex 命名空间下的 DataBaseCom（同一个 _db）
    /// </summary>
    public class DataBaseCom : Common.Data.DataBaseCom
    {
    }
}
