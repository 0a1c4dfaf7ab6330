// Stand-in for SQL Server: the contract between the TDS front end (TdsServer) and the T-SQL engine on SQLite (TSqlEngine).
using System;
using System.Collections.Generic;

namespace QuameNex.Stubs.SqlServer
{
    /// <summary>One column of a result set. DeclaredType is the SQL type name SQLite reports for the column (e.g. "int", "nvarchar(50)", "datetime"), or null for an expression.</summary>
    public sealed class ResultColumn
    {
        public string Name;
        public string DeclaredType;
    }

    /// <summary>What one statement of a batch gives back: a result set (Columns != null) and/or a row count (RecordsAffected >= 0).</summary>
    public sealed class StatementResult
    {
        public List<ResultColumn> Columns;
        public List<object[]> Rows;
        public int RecordsAffected = -1;
    }

    /// <summary>An error the client must see as a SqlException.</summary>
    public sealed class TSqlException : Exception
    {
        public int Number { get; }
        public TSqlException(int number, string message) : base(message) { Number = number; }
    }
}
