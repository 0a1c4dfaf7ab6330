/*
 * Metadata that SqlServerDatabase reads by reflection: TableName picks an entity's table
 * (otherwise the class name is used), DbField(false) keeps a property out of DbProperties and so
 * out of INSERT, UPDATE and key selection, and ProcCustomPage carries the arguments of the paging
 * stored procedure.
 */
using System;

namespace QuameNex.Common.Data
{
    /// <summary>
    /// 实体对应的表名
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public string Name { get; private set; }
        public TableNameAttribute(string name) { Name = name; }
    }

    /// <summary>
    /// 是否数据库字段（false: 不读写数据库）
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbFieldAttribute : Attribute
    {
        public bool IsDbField { get; private set; }
        /// <summary>
        /// With no argument the attribute marks a database field, the same as having no attribute;
        /// ToList still fills a DbField(false) property from a matching column.
        /// </summary>
        public DbFieldAttribute(bool isDbField = true) { IsDbField = isDbField; }
    }

    /// <summary>
    /// 存储过程分页参数（ProcCustomPage）
    /// </summary>
    public class ProcCustomPage
    {
        public ProcCustomPage(string tableName) { TableName = tableName; }
        public string TableName { get; set; }
        public string Fields { get; set; } = "*";
        public string OrderField { get; set; } = "";
        public string OrderType { get; set; } = "asc";
        public string WhereString { get; set; } = "";
        /// <summary>
        /// PageIndex is 1-based; GetPageWithSp also falls back to "*", "", "asc" and "" for null
        /// strings.
        /// </summary>
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }
}
