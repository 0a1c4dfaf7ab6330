// Stand-in for SQL Server: the T-SQL engine; runs this project's T-SQL (procedural parts, procedures, temp tables) on SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace QuameNex.Stubs.SqlServer
{
    public sealed class TSqlEngine : IDisposable
    {
        sealed class V { public object Val = DBNull.Value; public string Type; }
        sealed class Scope { public Dictionary<string, V> Vars = new Dictionary<string, V>(StringComparer.OrdinalIgnoreCase); public object Ret; }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly SqliteConnection _c;
        readonly sqlite3 _db;
        readonly Dictionary<string, ProcDef> _procs = new Dictionary<string, ProcDef>();
        List<StatementResult> _out = new List<StatementResult>();
        object _ident = DBNull.Value;
        long _rowcount;

        public TSqlEngine(string sqliteFile)
        {
            _c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = sqliteFile, Pooling = false }.ToString());
            _c.Open();
            _db = _c.Handle;
            TSqlFunctions.Register(_c);
            Raw("PRAGMA busy_timeout=30000");
            if (!"wal".Equals(Raw("PRAGMA journal_mode"))) Raw("PRAGMA journal_mode=WAL");
            if (Raw("SELECT 1 FROM sqlite_master WHERE name='__procs'") == null) Raw("CREATE TABLE IF NOT EXISTS __procs(name TEXT PRIMARY KEY COLLATE NOCASE, def TEXT)");
            Raw("CREATE TEMP VIEW sysobjects AS SELECT name COLLATE NOCASE AS name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'K' END AS xtype"
                + " FROM main.sqlite_master UNION ALL SELECT name, 'P' FROM main.__procs");
            // sysdatabases here holds one row, this file's name with a fixed dbid of 5; SQL Server
            // lists every database on the server, each with its own id.
            Raw("CREATE TEMP VIEW sysdatabases AS SELECT " + new Tok(Path.GetFileNameWithoutExtension(sqliteFile), 's').Sql + " AS name, 5 AS dbid");
        }

        public List<StatementResult> Execute(string tsql, IDictionary<string, object> parameters)
        {
            var sc = new Scope();
            if (parameters != null)
                foreach (var kv in parameters) sc.Vars[At(kv.Key)] = new V { Val = Norm(kv.Value), Type = TypeOf(kv.Value) };
            _out = new List<StatementResult>();
            Run(TSql.Parse(TSql.Lex(tsql)), sc);
            if (parameters != null)
                foreach (var k in parameters.Keys.ToList()) if (sc.Vars.TryGetValue(At(k), out V v)) parameters[k] = v.Val;
            return _out;
        }

        public void BeginTransaction() { if (raw.sqlite3_get_autocommit(_db) != 0) Raw("BEGIN IMMEDIATE"); }
        public void Commit() { if (raw.sqlite3_get_autocommit(_db) == 0) Raw("COMMIT"); }
        public void Rollback() { if (raw.sqlite3_get_autocommit(_db) == 0) Raw("ROLLBACK"); }

        public void ResetSession()
        {
            foreach (var r in Run1("SELECT name FROM sqlite_temp_master WHERE type='table' AND name LIKE '#%'", null).Rows)
                Raw("DROP TABLE temp." + TSql.Q((string)r[0]));
            _ident = DBNull.Value;
        }

        public static void LoadScript(string sqliteFile, string scriptText)
        {
            foreach (var f in new[] { "", "-wal", "-shm", "-journal" }) File.Delete(sqliteFile + f);
            using (var e = new TSqlEngine(sqliteFile))
            {
                e.BeginTransaction();
                foreach (var b in Regex.Split(scriptText, @"^[ \t]*GO[ \t]*(?:--.*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (b.Trim().Length == 0) continue;
                    try { e.Execute(b, null); }
                    catch (Exception x) { var s = b.Trim(); throw new TSqlException(x is TSqlException t ? t.Number : 50000, x.Message + " -- in batch: " + s.Substring(0, Math.Min(300, s.Length))); }
                }
                e.Commit();
            }
        }

        public void Dispose() => _c.Dispose();

        // ---- values ----

        static string At(string n) => n.StartsWith("@") ? n : "@" + n;

        static object Norm(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case DateTime d: return TSqlFunctions.Fmt(d);
                case Guid g: return g.ToString();
                // Decimals are stored as double here, so they lose SQL Server's exact decimal
                // arithmetic.
                case decimal m: return (double)m;
                case float f: return (double)f;
                case string _: case byte[] _: case double _: case DBNull _: return v;
                default: return Convert.ToInt64(v, Inv);
            }
        }

        static string TypeOf(object v) => v is string || v is Guid ? "nvarchar" : v is bool ? "bit" : v is DateTime ? "datetime"
            : v is byte[] ? "varbinary" : v is decimal || v is double || v is float ? "float" : v == null || v is DBNull ? null : "bigint";

        static object Coerce(object v, string type)
        {
            if (v == null) return DBNull.Value;
            if (v is DBNull || type == null) return v;
            string t = type.ToLowerInvariant();
            // Strings are kept at full length; SQL Server cuts a value assigned to a char or
            // varchar variable to the declared length, e.g. 'abcdefg' into varchar(5) gives
            // 'abcde'.
            if (TSql.IsCharType(t)) return v is string || v is byte[] ? v : v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv);
            if (t.Contains("int") || t == "bit")
            {
                // A string such as '1.5' is parsed as a number and truncated to 1, and 'true'
                // fails with 245; SQL Server rejects '1.5' for int and accepts 'TRUE' and 'FALSE'
                // for bit.
                long l = v is long x ? x : v is double dd ? (long)dd : v is string s && s.Trim() == "" ? 0
                    : v is string s1 && double.TryParse(s1, NumberStyles.Float, Inv, out double sd) ? (long)sd : long.MinValue;
                if (l == long.MinValue) throw new TSqlException(245, "Conversion failed when converting the value '" + v + "' to data type " + type + ".");
                return t == "bit" ? (l != 0 ? 1L : 0L) : l;
            }
            // No rounding to the declared scale is done here, whereas SQL Server rounds 1.005
            // assigned to decimal(10,2) to 1.01.
            if (t.StartsWith("decimal") || t.StartsWith("numeric") || t.StartsWith("float") || t.StartsWith("real") || t.Contains("money"))
                return v is string s2 ? double.Parse(s2, Inv) : Convert.ToDouble(v, Inv);
            return v;
        }

        static object Add(object a, object b, string op)
        {
            if (a is DBNull || b is DBNull) return DBNull.Value;
            // A string on either side makes this a concatenation, so '1' + 2 gives '12'; SQL
            // Server converts the string to int by type precedence and gives 3.
            if (op == "||" || a is string || b is string) return Convert.ToString(a, Inv) + Convert.ToString(b, Inv);
            if (a is long x && b is long y) return x + y;
            return Convert.ToDouble(a, Inv) + Convert.ToDouble(b, Inv);
        }

        static Scope Ps(params object[] a)
        {
            var s = new Scope();
            for (int i = 0; i < a.Length; i += 2) s.Vars[(string)a[i]] = new V { Val = a[i + 1] };
            return s;
        }

        V Var(Scope sc, string n) => sc.Vars.TryGetValue(n, out V v) ? v : throw new TSqlException(137, "Must declare the scalar variable \"" + n + "\".");

        // ---- statements ----

        // true once RETURN ran
        bool Run(List<St> l, Scope sc) => l.Any(s => Run(s, sc));

        bool Run(St s, Scope sc)
        {
            if (s == null) return false;
            switch (s.K)
            {
                case "sql": Sql(s.A, sc); return false;
                case "block": return Run(s.Body, sc);
                case "if": return Truth(s.A, sc) ? Run(s.Then, sc) : Run(s.Else, sc);
                case "while":
                    while (Truth(s.A, sc)) if (Run(s.Then, sc)) return true;
                    return false;
                case "return": sc.Ret = s.A == null ? 0L : Eval(s.A, sc); return true;
                // Declaring a name already in scope without an initializer keeps its current value
                // here; SQL Server rejects a second declaration of the same variable in a batch
                // (error 134).
                case "declare":
                    foreach (var it in s.Items)
                        if (it.Init != null || !sc.Vars.ContainsKey(it.Name)) sc.Vars[it.Name] = new V { Type = it.Type, Val = it.Init == null ? DBNull.Value : Coerce(Eval(it.Init, sc), it.Type) };
                    return false;
                case "set": { var v = Var(sc, s.Name); v.Val = Coerce(Eval(s.A, sc), v.Type); return false; }
                case "execstr": Run(TSql.Parse(TSql.Lex(Convert.ToString(Eval(s.A, sc), Inv))), new Scope()); return false;
                case "exec": Call(s, sc); return false;
                case "proc":
                    {
                        Run1("INSERT OR REPLACE INTO __procs(name, def) VALUES(@n, @d)", Ps("@n", TSql.Proc(s.A).Name, "@d", TSql.Emit(s.A))); return false;
                    }
            }
            return false;
        }

        List<Tok> Rw(List<Tok> a, Scope sc) => TSql.Rewrite(a, n => sc.Vars.TryGetValue(n, out V v) && (TSql.IsCharType(v.Type) || v.Type == null && v.Val is string), _ident, _rowcount);

        object Eval(List<Tok> e, Scope sc)
        {
            var l = new List<Tok> { new Tok("SELECT", 'w', "") }; l.AddRange(e);
            var r = Run1(TSql.Emit(Rw(l, sc)), sc);
            return r.Rows.Count > 0 ? r.Rows[0][0] : DBNull.Value;
        }

        bool Truth(List<Tok> c, Scope sc)
        {
            var l = new List<Tok> { new Tok("CASE", 'w', ""), new Tok("WHEN", 'w'), new Tok("(", 'o') };
            l.AddRange(c); l.Add(new Tok(")", 'o')); l.AddRange(TSql.Lex(" THEN 1 ELSE 0 END"));
            return Eval(l, sc) is long x && x == 1;
        }

        void Call(St s, Scope sc)
        {
            List<Item> ps; List<St> body = null; string sql = null; var ns = new Scope(); var args = s.Items;
            if (s.Name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                sql = Convert.ToString(Eval(args[0].Init, sc), Inv);
                var decl = args.Count > 1 ? TSql.Lex(Convert.ToString(Eval(args[1].Init, sc), Inv)) : new List<Tok>();
                ps = TSql.Params(decl, 0, decl.Count); args = args.Skip(2).ToList();
            }
            else
            {
                var def = Run1("SELECT def FROM __procs WHERE name=@n", Ps("@n", s.Name)).Rows.Select(r => (string)r[0]).FirstOrDefault()
                    ?? throw new TSqlException(2812, "Could not find stored procedure '" + s.Name + "'.");
                if (!_procs.TryGetValue(def, out ProcDef pd)) _procs[def] = pd = TSql.Proc(TSql.Lex(def));
                ps = pd.Ps; body = pd.Body;
            }
            // A parameter with no default that the call leaves out stays NULL here; SQL Server
            // fails the call with error 201 because the expected parameter was not supplied.
            foreach (var p in ps) ns.Vars[p.Name] = new V { Type = p.Type, Val = p.Init == null ? DBNull.Value : Coerce(Eval(p.Init, ns), p.Type) };
            var map = new List<(Item arg, Item par)>();
            for (int i = 0; i < args.Count; i++)
            {
                var a = args[i];
                var p = a.Name == null ? (i < ps.Count ? ps[i] : throw new TSqlException(8144, "Procedure or function " + s.Name + " has too many arguments specified."))
                    : ps.FirstOrDefault(x => x.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase)) ?? throw new TSqlException(8145, a.Name + " is not a parameter for procedure " + s.Name + ".");
                map.Add((a, p));
                if (!(a.Init.Count == 1 && a.Init[0].Is("DEFAULT"))) ns.Vars[p.Name].Val = Coerce(Eval(a.Init, sc), p.Type);
            }
            if (body != null) Run(body, ns); else Run(TSql.Parse(TSql.Lex(sql)), ns);
            foreach (var (a, p) in map)
                if (a.Out && a.Init.Count == 1 && a.Init[0].K == 'v') { var v = Var(sc, a.Init[0].T); v.Val = Coerce(ns.Vars[p.Name].Val, v.Type); }
            if (s.Ret != null) Var(sc, s.Ret).Val = ns.Ret ?? 0L;
        }

        void Sql(List<Tok> src, Scope sc)
        {
            var a = Rw(src, sc);
            if (a.Count == 0) return;
            int m = a[0].Is("WITH") ? TSql.Find(a, 1, a.Count, x => x.IsAny("SELECT", "INSERT", "UPDATE", "DELETE", "MERGE")) : 0;
            if (m < 0) m = 0;
            switch (a[m].U)
            {
                case "SELECT": Select(a, m, sc); return;
                case "INSERT": Insert(a, m, sc); return;
                case "UPDATE": Update(a, m, sc); return;
                case "DELETE": Delete(a, m, sc); return;
                case "MERGE": Merge(a, sc); return;
                // TRUNCATE TABLE runs as a DELETE, so an AUTOINCREMENT column keeps counting from
                // its old maximum; SQL Server's TRUNCATE resets the identity to its seed.
                case "TRUNCATE": Dml("DELETE FROM " + a[2].Sql, sc); return;
                case "CREATE": Create(a); return;
                case "DROP" when a[1].IsAny("PROC", "PROCEDURE"):
                    Run1("DELETE FROM __procs WHERE name=@n", Ps("@n", a[a.Count - 1].T)); return;
            }
            Run1(TSql.Emit(a), sc);
        }

        void Dml(string sql, Scope sc)
        {
            var r = Run1(sql, sc);
            _rowcount = r.RecordsAffected;
            _out.Add(new StatementResult { RecordsAffected = r.RecordsAffected });
        }

        void Select(List<Tok> a, int m, Scope sc)
        {
            int j = m + 1; if (j < a.Count && a[j].IsAny("DISTINCT", "ALL")) j++;
            if (j + 1 < a.Count && a[j].K == 'v' && a[j + 1].Op("=")) { Assign(a, j, sc); return; }
            int into = TSql.Find(a, m + 1, a.Count, x => x.Is("INTO"));
            if (into < 0)
            {
                var r = Run1(TSql.Emit(a), sc);
                r.RecordsAffected = -1; _rowcount = r.Rows?.Count ?? 0;
                if (r.Columns != null) _out.Add(r);
                return;
            }
            // SELECT .. INTO t FROM ..: create t from the query's columns, then INSERT INTO t SELECT ..
            string t = a[into + 1].T; bool temp = t.StartsWith("#");
            var q = new List<Tok>(a); q.RemoveRange(into, 2);
            bool single = TSql.Find(q, m, q.Count, x => x.Is("JOIN")) < 0;
            var cols = Run1(TSql.Emit(q), null, true).Columns.Select(c =>
                TSql.Q(c.Name) + (c.DeclaredType == null ? "" : c.DeclaredType == "INTEGER" && single ? " INTEGER PRIMARY KEY AUTOINCREMENT"
                : " " + c.DeclaredType + (TSql.IsCharType(c.DeclaredType) ? " COLLATE NOCASE" : "")));
            if (temp) Raw("DROP TABLE IF EXISTS temp." + TSql.Q(t));
            Raw("CREATE " + (temp ? "TEMP " : "") + "TABLE " + TSql.Q(t) + " (" + string.Join(", ", cols) + ")");
            Dml(TSql.Emit(q, 0, m) + " INSERT INTO " + TSql.Q(t) + " " + TSql.Emit(q, m), sc);
        }

        // SELECT @a = x, @b = y [FROM ..]: the last row wins; @v = @v + x accumulates over the rows
        void Assign(List<Tok> a, int j, Scope sc)
        {
            int from = TSql.Find(a, j, a.Count, x => x.Is("FROM")), end = from < 0 ? a.Count : from;
            var items = TSql.Split(a, j, end); var ops = new string[items.Count]; var exprs = new List<string>();
            for (int k = 0; k < items.Count; k++)
            {
                var it = items[k]; var e = it.GetRange(2, it.Count - 2);
                if (e.Count > 2 && e[0].K == 'v' && e[0].T.Equals(it[0].T, StringComparison.OrdinalIgnoreCase) && (e[1].Op("+") || e[1].Op("||")))
                { ops[k] = e[1].T; e = e.GetRange(2, e.Count - 2); }
                exprs.Add(TSql.Emit(e));
            }
            var r = Run1(TSql.Emit(a, 0, j) + " " + string.Join(", ", exprs) + " " + TSql.Emit(a, end), sc);
            foreach (var row in r.Rows)
                for (int k = 0; k < items.Count; k++)
                {
                    var v = Var(sc, items[k][0].T);
                    v.Val = Coerce(ops[k] == null ? row[k] : Add(v.Val, row[k], ops[k]), v.Type);
                }
            _rowcount = r.Rows.Count;
        }

        List<(string Name, string Type, bool Ident)> Cols(string table)
        {
            return Run1("SELECT name, type, pk FROM pragma_table_info(@t)", Ps("@t", table)).Rows
                .Select(r => ((string)r[0], (string)r[1], (string)r[1] == "INTEGER" && (long)r[2] == 1)).ToList();
        }

        void Insert(List<Tok> a, int m, Scope sc)
        {
            int k = m + 1; if (a[k].Is("INTO")) k++;
            if (k + 1 < a.Count && !a[k + 1].Op("("))
            {
                var cols = Cols(a[k].T);
                if (cols.Any(c => c.Ident)) a.InsertRange(k + 1, TSql.Lex(" (" + string.Join(", ", cols.Where(c => !c.Ident).Select(c => TSql.Q(c.Name))) + ")"));
            }
            Dml(TSql.Emit(a), sc);
        }

        // FROM items of an UPDATE/DELETE .. FROM: finds the one the target names (alias or table), as SQL Server binds it
        static (string Table, string Ref) Target(List<Tok> a, int from, int end, string name)
        {
            var items = new List<(Tok tab, string alias)>();
            for (int i = from + 1, d = 0; i < end; i++)
            {
                if (a[i].Op("(")) d++; else if (a[i].Op(")")) d--;
                if (d != 0 && !(d == 1 && a[i].Op("("))) continue;
                if (!(i == from + 1 || a[i - 1].Is("JOIN") || a[i - 1].Op(","))) continue;
                int j = a[i].Op("(") ? TSql.Match(a, i) : i, k = j + 1;
                if (k < end && a[k].Is("AS")) k++;
                string al = k < end && a[k].Name && !a[k].IsAny("INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "JOIN", "ON", "WHERE", "GROUP", "ORDER", "WITH") ? a[k].T : null;
                items.Add((a[i].Op("(") ? null : a[i], al));
                if (j > i) { i = j; d = 0; }
            }
            var hit = items.FirstOrDefault(x => x.alias != null && x.alias.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (hit.tab == null) hit = items.FirstOrDefault(x => x.tab != null && x.tab.T.Equals(name, StringComparison.OrdinalIgnoreCase));
            return hit.tab == null ? (null, null) : (hit.tab.Sql, hit.alias != null ? TSql.Q(hit.alias) : hit.tab.Sql);
        }

        static string StripQualifiers(List<Tok> it) { while (it.Count > 2 && it[1].Op(".")) it = it.GetRange(2, it.Count - 2); return TSql.Emit(it); }

        void Update(List<Tok> a, int m, Scope sc)
        {
            int set = TSql.Find(a, m + 1, a.Count, x => x.Is("SET")), from = TSql.Find(a, set + 1, a.Count, x => x.Is("FROM"));
            int where = TSql.Find(a, Math.Max(from, set) + 1, a.Count, x => x.Is("WHERE")), end = where < 0 ? a.Count : where;
            var sets = TSql.Split(a, set + 1, from >= 0 ? from : end);
            string pre = TSql.Emit(a, 0, m) + " ", w = where < 0 ? null : TSql.Emit(a, where + 1);
            var tg = from < 0 ? (null, null) : Target(a, from, end, a[m + 1].T);
            if (tg.Table == null)
            {
                Dml(TSql.Emit(a, 0, set + 1) + " " + string.Join(", ", sets.Select(StripQualifiers)) + " " + TSql.Emit(a, from >= 0 ? from : end), sc);
                return;
            }
            string f = TSql.Emit(a, from + 1, end), cols = string.Join(", ", sets.Select(it => it[it.FindIndex(x => x.Op("=")) - 1].Sql));
            string vals = string.Join(", ", sets.Select(it => TSql.Emit(it, it.FindIndex(x => x.Op("=")) + 1)));
            Dml(pre + "UPDATE " + tg.Table + " AS __t SET (" + cols + ") = (SELECT " + vals + " FROM " + f + " WHERE " + tg.Ref + ".rowid = __t.rowid"
                + (w == null ? "" : " AND (" + w + ")") + ") WHERE __t.rowid IN (SELECT " + tg.Ref + ".rowid FROM " + f + (w == null ? "" : " WHERE " + w) + ")", sc);
        }

        void Delete(List<Tok> a, int m, Scope sc)
        {
            int k = m + 1; if (a[k].Is("FROM")) k++;
            string pre = TSql.Emit(a, 0, m) + " ";
            if (!(k + 1 < a.Count && a[k + 1].Is("FROM"))) { Dml(pre + "DELETE FROM " + TSql.Emit(a, k), sc); return; }
            int from = k + 1, where = TSql.Find(a, from + 1, a.Count, x => x.Is("WHERE")), end = where < 0 ? a.Count : where;
            var tg = Target(a, from, end, a[k].T);
            if (tg.Table == null) throw new TSqlException(4104, "The multi-part identifier \"" + a[k].T + "\" could not be bound.");
            Dml(pre + "DELETE FROM " + tg.Table + " WHERE rowid IN (SELECT " + tg.Ref + ".rowid FROM " + TSql.Emit(a, from + 1) + ")", sc);
        }

        // MERGE: by the ON condition; NOT MATCHED BY SOURCE first, then MATCHED, then NOT MATCHED (BY TARGET)
        void Merge(List<Tok> a, Scope sc)
        {
            int k = 1; if (a[k].Is("INTO")) k++;
            string tg = a[k].Sql, tname = a[k].T; k++;
            if (a[k].Is("AS")) k++;
            string ta = tg; if (!a[k].Is("USING")) ta = a[k++].Sql;
            k++;
            string src; if (a[k].Op("(")) { int e = TSql.Match(a, k); src = TSql.Emit(a, k, e + 1); k = e + 1; } else src = a[k++].Sql;
            if (a[k].Is("AS")) k++;
            string sa = src; if (!a[k].Is("ON")) sa = a[k++].Sql;
            var whens = new List<int>();
            for (int i = k; i >= 0 && i < a.Count; i = TSql.Find(a, i + 1, a.Count, x => x.Is("WHEN"))) if (a[i].Is("WHEN")) whens.Add(i);
            string on = "(" + TSql.Emit(a, k + 1, whens[0]) + ")";
            string srcT = src + " AS " + sa, tgT = tg + " AS " + ta;
            var sqls = new string[3];
            for (int w = 0; w < whens.Count; w++)
            {
                int i = whens[w] + 1, e = w + 1 < whens.Count ? whens[w + 1] : a.Count;
                bool not = a[i].Is("NOT"); if (not) i++;
                i++; string by = "TARGET"; if (a[i].Is("BY")) { by = a[i + 1].U; i += 2; }
                int th = TSql.Find(a, i, e, x => x.Is("THEN"));
                string c = a[i].Is("AND") ? " AND (" + TSql.Emit(a, i + 1, th) + ")" : "";
                i = th + 1; string act = a[i].U;
                string sets = act == "UPDATE" ? string.Join(", ", TSql.Split(a, i + 2, e).Select(StripQualifiers)) : null;
                if (!not)
                    sqls[1] = act == "UPDATE" ? "UPDATE " + tgT + " SET " + sets + " FROM " + srcT + " WHERE " + on + c
                        : "DELETE FROM " + tgT + " WHERE EXISTS (SELECT 1 FROM " + srcT + " WHERE " + on + c + ")";
                else if (by == "SOURCE")
                    sqls[0] = (act == "UPDATE" ? "UPDATE " + tgT + " SET " + sets : "DELETE FROM " + tgT) + " WHERE NOT EXISTS (SELECT 1 FROM " + srcT + " WHERE " + on + ")" + c;
                else
                {
                    int v = TSql.Find(a, i + 1, e, x => x.Is("VALUES"));
                    string cols = a[i + 1].Op("(") ? TSql.Emit(a, i + 1, v) : "(" + string.Join(", ", Cols(tname).Where(x => !x.Ident).Select(x => TSql.Q(x.Name))) + ")";
                    int ve = TSql.Match(a, v + 1);
                    sqls[2] = "INSERT INTO " + tg + " " + cols + " SELECT " + TSql.Emit(a, v + 2, ve) + " FROM " + srcT + " WHERE NOT EXISTS (SELECT 1 FROM " + tgT + " WHERE " + on + ")" + c;
                }
            }
            long n = 0;
            // The branches run as separate statements, so a later branch sees rows an earlier one
            // changed, and a target row matched by several source rows is updated from one of
            // them; SQL Server's MERGE matches against the target as it was and fails with error
            // 8672 on such duplicates.
            foreach (var s in sqls) if (s != null) n += Run1(s, sc).RecordsAffected;
            _rowcount = n;
            _out.Add(new StatementResult { RecordsAffected = (int)n });
        }

        void Create(List<Tok> a)
        {
            if (a[1].Is("TABLE")) { CreateTable(a); return; }
            if (a[1].Is("VIEW"))
            {
                int x = TSql.Find(a, 3, a.Count, t => t.Is("AS"));
                Raw("CREATE VIEW " + a[2].Sql + " " + TSql.Emit(a, 3, x).Replace("WITH SCHEMABINDING", "") + " AS " + TSql.Emit(a, x + 1));
                return;
            }
            Raw(TSql.Emit(a));
        }

        void CreateTable(List<Tok> a)
        {
            string name = a[2].T; bool temp = name.StartsWith("#");
            int open = 3, close = TSql.Match(a, open);
            var items = TSql.Split(a, open + 1, close);
            bool hasIdent = items.Any(it => it.Any(t => t.Is("IDENTITY")));
            var defs = new List<string>();
            foreach (var it in items)
            {
                if (it.Count == 0) continue;
                if (it[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX"))
                {
                    int i = it[0].Is("CONSTRAINT") ? 2 : 0, g = it.FindIndex(t => t.Op("("));
                    // Table-level FOREIGN KEY and CHECK constraints are dropped here, and
                    // column-level CHECK and REFERENCES clauses are skipped below, so none of them
                    // is enforced, unlike SQL Server.
                    if (!it[i].IsAny("PRIMARY", "UNIQUE") || g < 0) continue;
                    var cols = TSql.Split(it, g + 1, TSql.Match(it, g)).Select(c => c[0]).ToList();
                    bool pk = it[i].Is("PRIMARY") && !hasIdent;
                    if (hasIdent && cols.Count == 1 && items.Any(c => c.Count > 0 && c[0].T.Equals(cols[0].T, StringComparison.OrdinalIgnoreCase) && c.Any(t => t.Is("IDENTITY")))) continue;
                    defs.Add((pk ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(c => c.Sql)) + ")");
                    continue;
                }
                int j = 2; if (j < it.Count && it[j].Op("(")) j = TSql.Match(it, j) + 1;
                string type = TSql.TypeText(it, 1, j).Replace("(max)", "(-1)").Replace("(MAX)", "(-1)");
                bool ident = false, notNull = false, pkc = false, uniq = false; string def = null;
                for (int i = j; i < it.Count; i++)
                {
                    var t = it[i];
                    if (t.Is("IDENTITY")) { ident = true; if (i + 1 < it.Count && it[i + 1].Op("(")) i = TSql.Match(it, i + 1); }
                    else if (t.Is("NOT") && i + 1 < it.Count && it[i + 1].Is("NULL")) { notNull = true; i++; }
                    else if (t.Is("PRIMARY")) { pkc = true; i++; }
                    else if (t.Is("UNIQUE")) uniq = true;
                    else if (t.IsAny("CONSTRAINT", "COLLATE")) i++;
                    else if (t.Is("CHECK")) i = TSql.Match(it, i + 1);
                    else if (t.Is("REFERENCES")) break;
                    else if (t.Is("DEFAULT"))
                    {
                        int e = it[i + 1].Op("(") ? TSql.Match(it, i + 1) : i + 2 < it.Count && it[i + 2].Op("(") ? TSql.Match(it, i + 2) : it[i + 1].Op("-") ? i + 2 : i + 1;
                        def = TSql.Emit(it, i + 1, e + 1); i = e;
                    }
                }
                // COLLATE NOCASE folds only ASCII letters, so 'É' and 'é' compare as different
                // here, while SQL Server's case-insensitive collations treat them as equal.
                defs.Add(TSql.Q(it[0].T) + (ident ? " INTEGER PRIMARY KEY AUTOINCREMENT" : " " + type + (TSql.IsCharType(type) ? " COLLATE NOCASE" : "")
                    + (notNull ? " NOT NULL" : "") + (pkc ? (hasIdent ? " UNIQUE" : " PRIMARY KEY") : "") + (uniq ? " UNIQUE" : "") + (def != null ? " DEFAULT (" + def + ")" : "")));
            }
            if (temp) Raw("DROP TABLE IF EXISTS temp." + TSql.Q(name));
            Raw("CREATE " + (temp ? "TEMP " : "") + "TABLE " + TSql.Q(name) + " (" + string.Join(", ", defs) + ")");
        }

        // ---- SQLite ----

        object Raw(string sql) { var r = Run1(sql, null); return r.Rows != null && r.Rows.Count > 0 ? r.Rows[0][0] : null; }

        StatementResult Run1(string sql, Scope sc, bool describe = false)
        {
            var res = new StatementResult();
            int before = raw.sqlite3_total_changes(_db);
            // Any error ends the whole batch with a TSqlException; in SQL Server many statement
            // errors, such as a key violation, end only that statement and the batch goes on.
            if (raw.sqlite3_prepare_v2(_db, sql, out sqlite3_stmt st, out string _) != 0) throw Error(sql);
            try
            {
                if (st.IsInvalid) return res;
                for (int i = 1, n = raw.sqlite3_bind_parameter_count(st); i <= n; i++)
                {
                    string name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                    object v = sc == null ? null : Var(sc, name).Val;
                    int rc = v is long l ? raw.sqlite3_bind_int64(st, i, l) : v is double d ? raw.sqlite3_bind_double(st, i, d)
                        : v is string s ? raw.sqlite3_bind_text(st, i, s) : v is byte[] b ? raw.sqlite3_bind_blob(st, i, b) : raw.sqlite3_bind_null(st, i);
                }
                int nc = raw.sqlite3_column_count(st);
                if (nc > 0)
                {
                    res.Columns = new List<ResultColumn>(); res.Rows = new List<object[]>();
                    for (int i = 0; i < nc; i++)
                    {
                        string name = raw.sqlite3_column_name(st, i).utf8_to_string(), decl = raw.sqlite3_column_decltype(st, i).utf8_to_string();
                        string origin = raw.sqlite3_column_origin_name(st, i).utf8_to_string();
                        if (origin == null && !Regex.IsMatch(name ?? "", @"^[\p{L}_][\p{L}\p{N}_]*$")) name = "";
                        if (!describe && decl != null) decl = decl == "INTEGER" || decl == "INT" ? "int" : decl.Replace("(-1)", "(max)");
                        res.Columns.Add(new ResultColumn { Name = name, DeclaredType = decl });
                    }
                }
                if (describe) return res;
                int step;
                while ((step = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                {
                    var row = new object[nc];
                    for (int i = 0; i < nc; i++)
                        switch (raw.sqlite3_column_type(st, i))
                        {
                            case raw.SQLITE_INTEGER: row[i] = raw.sqlite3_column_int64(st, i); break;
                            case raw.SQLITE_FLOAT: row[i] = raw.sqlite3_column_double(st, i); break;
                            case raw.SQLITE_TEXT: row[i] = raw.sqlite3_column_text(st, i).utf8_to_string(); break;
                            case raw.SQLITE_BLOB: row[i] = raw.sqlite3_column_blob(st, i).ToArray(); break;
                            default: row[i] = DBNull.Value; break;
                        }
                    res.Rows.Add(row);
                }
                if (step != raw.SQLITE_DONE) throw Error(sql);
                res.RecordsAffected = raw.sqlite3_total_changes(_db) - before;
                long id = raw.sqlite3_last_insert_rowid(_db);
                if (res.RecordsAffected > 0 && sql.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase)) _ident = id;
                return res;
            }
            finally { raw.sqlite3_finalize(st); }
        }

        TSqlException Error(string sql)
        {
            string m = raw.sqlite3_errmsg(_db).utf8_to_string() ?? "error";
            // The numbers match SQL Server's for these cases, but the message is SQLite's text
            // with the SQL appended, not SQL Server's wording; anything else becomes 50000.
            int n = m.StartsWith("no such table") ? 208 : m.StartsWith("no such column") ? 207 : m.Contains("UNIQUE constraint") ? 2627
                : m.Contains("NOT NULL constraint") ? 515 : m.Contains("syntax error") ? 102 : m.Contains("values for") ? 213 : 50000;
            return new TSqlException(n, m + " -- SQL: " + (sql.Length > 400 ? sql.Substring(0, 400) : sql));
        }
    }
}
