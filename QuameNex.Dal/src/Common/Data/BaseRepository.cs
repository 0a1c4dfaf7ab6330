/*
 * Generic repository for one entity type that builds SQL from the type's [TableName] and
 * properties and runs it on the shared DataBaseCom._db instance. Keys default to the first
 * database property. String where arguments are spliced into the SQL after WHERE 1=1, so they must
 * be empty or begin with AND, while anonymous-object filters become parameterized equality tests.
 * Each call opens and closes its own connection through SqlServerDatabase, so no two calls share a
 * transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuameNex.Common.Data
{
    /// <summary>
    /// 实体仓储基类：按 [TableName] 与属性生成 SQL
    /// </summary>
    public class BaseRepository<T> where T : class
    {
        protected static SqlServerDatabase _db { get { return DataBaseCom._db; } }

        protected static string Table { get { return SqlServerDatabase.TableName(typeof(T)); } }

        /// <summary>
        /// First() throws when T has no public property with both a getter and a setter left after
        /// DbField filtering.
        /// </summary>
        private static string FirstKey { get { return SqlServerDatabase.DbProperties(typeof(T)).First().Name; } }

        public T Get(object id, string key = null)
        {
            // Only the first matching row is mapped; null when nothing matches.
            return _db.ExecuteReader<T>(string.Format("SELECT * FROM [{0}] WHERE [{1}]=@id", Table, key ?? FirstKey), new { id }).FirstOrDefault();
        }

        public IEnumerable<T> GetAll()
        {
            return _db.GetAll<T>();
        }

        /// <summary>
        /// A string filter goes to the raw-text branch of Where, so no parameters are bound and
        /// values must be inline.
        /// </summary>
        public IEnumerable<T> GetAll(string where)
        {
            return _db.GetWhere<T>(where);
        }

        public IEnumerable<T> GetWhere(object where)
        {
            return _db.GetWhere<T>(where);
        }

        public IEnumerable<T> GetList(string sql, object param)
        {
            return _db.ExecuteReader<T>(sql, param);
        }

        public IEnumerable<T> GetTop(string orderField, string where, string orderType, int top)
        {
            // orderField, where and orderType enter the SQL text as given; e.g. top 5 with where "
            // AND WeekID=2" gives SELECT TOP 5 * FROM [Week] WHERE 1=1 AND WeekID=2 ORDER BY ...
            return _db.ExecuteReader<T>(string.Format("SELECT TOP {0} * FROM [{1}] WHERE 1=1 {2} ORDER BY {3} {4}", top, Table, where, orderField, orderType));
        }

        public int Count(string where = null)
        {
            return _db.CountWhere<T>(where);
        }

        public int CountWhere(object where)
        {
            return _db.CountWhere<T>(where);
        }

        /// <summary>
        /// 新增：主键未赋值（0）时按自增插入并返回新 ID，否则插入全部字段
        /// </summary>
        public int Insert(T model)
        {
            var key = SqlServerDatabase.DbProperties(typeof(T)).First();
            object value = key.GetValue(model);
            // Example: a model whose first property is 0 goes to InsertIdentityBy, which returns
            // the new identity and writes it back; a key of 7, or a non-int key, inserts every
            // field and returns the affected row count instead.
            return value is int i && i == 0 ? _db.InsertIdentityBy(model, key.Name) : _db.InsertNoIdentity(model);
        }

        public int InsertNoIdentity(T model)
        {
            return _db.InsertNoIdentity(model);
        }

        public bool InsertCustomIdentity(T model)
        {
            // True when at least one row was inserted.
            return _db.InsertNoIdentity(model) > 0;
        }

        public int InsertIdentityBy(T model, string key)
        {
            return _db.InsertIdentityBy(model, key);
        }

        public virtual int Update(T model)
        {
            return _db.Update(model);
        }

        public int Update(T model, string key, string value = null)
        {
            return _db.Update(model, key, value);
        }

        public int UpdateFields(string table, string fields, string where)
        {
            // Unlike the other members, the table comes from the argument rather than T; fields is
            // a raw SET list such as "[Remark]=''".
            return _db.ExecuteNonQuery(string.Format("UPDATE [{0}] SET {1} WHERE 1=1 {2}", table, fields, where));
        }

        public int Delete(object id, string key = null)
        {
            return _db.ExecuteNonQuery(string.Format("DELETE FROM [{0}] WHERE [{1}]=@id", Table, key ?? FirstKey), new { id });
        }

        public int DeleteWhere(string where)
        {
            return _db.DeleteWhere<T>(where);
        }

        public DataTable GetPageWithSp(ProcCustomPage pp, out int recordCount)
        {
            return _db.GetPageWithSp(pp, out recordCount);
        }
    }
}
