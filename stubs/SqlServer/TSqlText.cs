// Stand-in for SQL Server: T-SQL tokens, the statement parser and the dialect rewrites that TSqlEngine runs on SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QuameNex.Stubs.SqlServer
{
    // K: w word, q [quoted] name, s string literal (T unescaped), n number, v @variable, o operator
    sealed class Tok
    {
        public string T, W; public char K;
        public Tok(string t, char k, string w = " ") { T = t; K = k; W = w; }
        public bool Is(string s) => K == 'w' && string.Equals(T, s, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] s) => K == 'w' && s.Any(Is);
        public bool Op(string s) => K == 'o' && T == s;
        public bool Name => K == 'w' || K == 'q';
        public string U => T.ToUpperInvariant();
        public string Sql => K == 's' ? "'" + T.Replace("'", "''") + "'" : K == 'q' || K == 'w' && T[0] == '#' ? TSql.Q(T) : T;
    }

    sealed class Item { public string Name, Type; public List<Tok> Init; public bool Out; }

    sealed class St
    {
        public string K, Name, Ret; public List<Tok> A; public St Then, Else;
        public List<St> Body = new List<St>(); public List<Item> Items = new List<Item>();
    }

    sealed class ProcDef { public string Name; public List<Item> Ps; public List<St> Body; }

    static class TSql
    {
        static readonly HashSet<string> Start = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "INSERT", "UPDATE", "DELETE", "WITH", "MERGE", "CREATE", "DROP", "ALTER", "TRUNCATE", "SET", "DECLARE",
            "IF", "WHILE", "BEGIN", "END", "ELSE", "EXEC", "EXECUTE", "RETURN", "PRINT", "GO", "USE" };
        static readonly string[] NotOperand = { "SELECT", "WHERE", "AND", "OR", "NOT", "ON", "THEN", "ELSE", "WHEN", "SET", "BY", "RETURN",
            "AS", "IN", "LIKE", "IS", "CASE", "FROM", "JOIN", "HAVING", "BETWEEN", "VALUES", "DISTINCT", "EXISTS", "IF", "WHILE", "PRINT" };
        static readonly string[] StrFuncs = { "SUBSTRING", "REPLACE", "LTRIM", "RTRIM", "UPPER", "LOWER", "STUFF", "LEFT", "RIGHT", "group_concat", "NEWID" };

        public static string Q(string n) => "\"" + n.Replace("\"", "\"\"") + "\"";
        static bool WordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '@';
        public static bool IsCharType(string t) => t != null && (t.IndexOf("char", StringComparison.OrdinalIgnoreCase) >= 0
            || t.IndexOf("text", StringComparison.OrdinalIgnoreCase) >= 0 || t.StartsWith("sysname", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("uniqueidentifier", StringComparison.OrdinalIgnoreCase));

        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>(); var ws = new StringBuilder(); int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { ws.Append(c); i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; ws.Append(' '); continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int d = 0;
                    do { if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { d++; i += 2; } else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { d--; i += 2; } else i++; } while (d > 0 && i < n);
                    ws.Append(' '); continue;
                }
                int st = i; char k; string t;
                // The N prefix is dropped, so Unicode and non-Unicode literals become the same
                // string token, unlike SQL Server, which types them nvarchar and varchar.
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char e = c == '[' ? ']' : c; var b = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == e) { if (i + 1 < n && s[i + 1] == e) { b.Append(e); i += 2; continue; } i++; break; } b.Append(s[i++]); }
                    k = c == '\'' ? 's' : 'q'; t = b.ToString();
                }
                else if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    k = 'n'; t = s.Substring(st, i - st);
                }
                else if (WordChar(c))
                {
                    while (i < n && WordChar(s[i])) i++;
                    t = s.Substring(st, i - st); k = c == '@' ? 'v' : 'w';
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    t = two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||" ? two : c.ToString();
                    i += t.Length; k = 'o';
                }
                r.Add(new Tok(t, k, ws.ToString())); ws.Clear();
            }
            return r;
        }

        public static string Emit(List<Tok> a, int from = 0, int to = int.MaxValue)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to && i < a.Count; i++)
            {
                string x = a[i].Sql;
                if (sb.Length > 0) { if (a[i].W.Length > 0) sb.Append(a[i].W); else if (WordChar(sb[sb.Length - 1]) && WordChar(x[0])) sb.Append(' '); }
                sb.Append(x);
            }
            return sb.ToString();
        }

        public static int Match(List<Tok> a, int i)
        {
            for (int d = 0; i < a.Count; i++) { if (a[i].Op("(")) d++; else if (a[i].Op(")") && --d == 0) return i; }
            return a.Count - 1;
        }

        // first token at paren depth 0 in [from,to) that satisfies f, or -1
        public static int Find(List<Tok> a, int from, int to, Func<Tok, bool> f)
        {
            for (int i = Math.Max(from, 0), d = 0; i < to && i < a.Count; i++)
            {
                if (a[i].Op("(")) d++;
                else if (a[i].Op(")")) { if (--d < 0) return -1; }
                else if (d == 0 && f(a[i])) return i;
            }
            return -1;
        }

        public static List<List<Tok>> Split(List<Tok> a, int from, int to)
        {
            var r = new List<List<Tok>>(); var cur = new List<Tok>();
            for (int i = from, d = 0; i < to && i < a.Count; i++)
            {
                if (a[i].Op("(")) d++; else if (a[i].Op(")")) d--;
                if (d == 0 && a[i].Op(",")) { r.Add(cur); cur = new List<Tok>(); } else cur.Add(a[i]);
            }
            if (cur.Count > 0 || r.Count > 0) r.Add(cur);
            return r;
        }

        public static string TypeText(List<Tok> a, int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to && i < a.Count; i++)
            {
                if (sb.Length > 0 && WordChar(sb[sb.Length - 1]) && WordChar(a[i].T[0])) sb.Append(' ');
                sb.Append(a[i].T);
            }
            return sb.Length == 0 ? null : sb.ToString();
        }

        // ---- statements ----

        public static List<St> Parse(List<Tok> t)
        {
            var l = new List<St>(); int p = 0;
            while (p < t.Count) { var s = Stmt(t, ref p); if (s != null) l.Add(s); }
            return l;
        }

        static void Semis(List<Tok> t, ref int p) { while (p < t.Count && t[p].Op(";")) p++; }

        static St Stmt(List<Tok> t, ref int p)
        {
            Semis(t, ref p);
            if (p >= t.Count) return null;
            string u = t[p].K == 'w' ? t[p].U : "";
            switch (u)
            {
                case "BEGIN":
                    {
                        p++; var b = new St { K = "block" };
                        while (true)
                        {
                            Semis(t, ref p);
                            if (p >= t.Count || t[p].Is("END")) break;
                            var s = Stmt(t, ref p); if (s != null) b.Body.Add(s);
                        }
                        p++; return b;
                    }
                case "IF":
                    {
                        p++; var s = new St { K = "if", A = Span(t, ref p, "expr") };
                        s.Then = Stmt(t, ref p); Semis(t, ref p);
                        if (p < t.Count && t[p].Is("ELSE")) { p++; s.Else = Stmt(t, ref p); }
                        return s;
                    }
                case "WHILE": { p++; var s = new St { K = "while", A = Span(t, ref p, "expr") }; s.Then = Stmt(t, ref p); return s; }
                case "DECLARE":
                    {
                        p++; var s = new St { K = "declare" }; var a = Span(t, ref p, "expr");
                        foreach (var it in Split(a, 0, a.Count))
                        {
                            int eq = it.FindIndex(x => x.Op("=")), ts = it.Count > 1 && it[1].Is("AS") ? 2 : 1;
                            s.Items.Add(new Item { Name = it[0].T, Type = TypeText(it, ts, eq < 0 ? it.Count : eq), Init = eq < 0 ? null : it.GetRange(eq + 1, it.Count - eq - 1) });
                        }
                        return s;
                    }
                case "SET":
                    if (p + 2 < t.Count && t[p + 1].K == 'v' && t[p + 2].Op("=")) { string n = t[p + 1].T; p += 3; return new St { K = "set", Name = n, A = Span(t, ref p, "expr") }; }
                    // These SET options have no effect in this stub, whereas SQL Server applies
                    // them.
                    p++; Span(t, ref p, "expr"); return null;   // SET IDENTITY_INSERT / NOCOUNT / ANSI_NULLS ...
                case "EXEC": case "EXECUTE": return Exec(t, ref p);
                case "RETURN":
                    {
                        p++; var s = new St { K = "return" };
                        if (p < t.Count && !t[p].Op(";") && !(t[p].K == 'w' && Start.Contains(t[p].T))) s.A = Span(t, ref p, "expr");
                        return s;
                    }
                // PRINT output and the USE database switch are dropped here; SQL Server sends the
                // message to the client and changes the current database.
                case "PRINT": case "USE": p++; Span(t, ref p, "expr"); return null;
                // GO is taken as a statement here, while SQL Server itself rejects it, since only
                // client tools treat it as a batch separator.
                case "GO": p++; return null;
                case "END": case "ELSE": p++; throw new TSqlException(156, "Incorrect syntax near the keyword '" + u + "'.");
                case "CREATE": case "ALTER":
                    {
                        int q = p + 1; if (q < t.Count && t[q].Is("OR")) q += 2;
                        if (q < t.Count && (t[q].Is("PROC") || t[q].Is("PROCEDURE"))) { var s = new St { K = "proc", A = t.GetRange(p, t.Count - p) }; p = t.Count; return s; }
                        break;
                    }
            }
            return new St { K = "sql", A = Span(t, ref p, u) };
        }

        // One statement's tokens: up to ';' or the keyword that starts the next statement (T-SQL needs no separators).
        static List<Tok> Span(List<Tok> t, ref int p, string kind)
        {
            int s = p, d = 0, cs = 0, end = -1; bool main = kind != "WITH", body = false;
            if (kind == "CREATE" && p + 1 < t.Count && t[p + 1].Is("VIEW")) { kind = "VIEW"; main = false; }
            if (kind != "expr") p++;
            for (; p < t.Count; p++)
            {
                Tok x = t[p];
                if (x.Op("(")) { d++; continue; }
                if (x.Op(")")) { d--; continue; }
                if (d > 0) continue;
                if (x.Op(";")) { end = p++; break; }
                if (x.K != 'w') continue;
                if (x.Is("CASE")) { cs++; continue; }
                if (x.Is("END") && cs > 0) { cs--; continue; }
                if (x.Is("ELSE") && cs > 0) continue;
                if (x.Is("VALUES")) body = true;
                if (!Start.Contains(x.T) || kind == "MERGE") continue;
                string u = x.U, prev = p > s ? t[p - 1].T.ToUpperInvariant() : "";
                if (u == "SELECT" && (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT")) continue;
                if (u == "WITH" && p + 1 < t.Count && (t[p + 1].Op("(") || t[p + 1].IsAny("CHECK", "NOCHECK"))) continue;
                if (!main && (u == "SELECT" || u == "INSERT" || u == "UPDATE" || u == "DELETE" || u == "MERGE" || u == "WITH")) { main = u != "WITH"; kind = u; continue; }
                if (kind == "INSERT" && !body && u == "SELECT") { body = true; continue; }
                if (kind == "UPDATE" && !body && u == "SET") { body = true; continue; }
                if (kind == "DROP" && u == "IF" || (kind == "CREATE" || kind == "ALTER") && u == "WITH") continue;
                break;
            }
            if (end < 0) end = p;
            return t.GetRange(s, end - s);
        }

        static St Exec(List<Tok> t, ref int p)
        {
            p++; var s = new St { K = "exec" };
            if (p < t.Count && t[p].Op("(")) { int m = Match(t, p); s.K = "execstr"; s.A = t.GetRange(p + 1, m - p - 1); p = m + 1; return s; }
            if (p + 1 < t.Count && t[p].K == 'v' && t[p + 1].Op("=")) { s.Ret = t[p].T; p += 2; }
            s.Name = t[p++].T;
            // Only the last part of a dotted procedure name is kept, so server, database and
            // schema parts are ignored, unlike SQL Server's name resolution.
            while (p + 1 < t.Count && t[p].Op(".")) { s.Name = t[p + 1].T; p += 2; }
            var a = Span(t, ref p, "expr");
            foreach (var it in Split(a, 0, a.Count))
            {
                if (it.Count == 0) continue;
                var x = new Item { Out = it.Count > 1 && it[it.Count - 1].IsAny("OUTPUT", "OUT") };
                if (x.Out) it.RemoveAt(it.Count - 1);
                if (it.Count > 2 && it[0].K == 'v' && it[1].Op("=")) { x.Name = it[0].T; it.RemoveRange(0, 2); }
                x.Init = it; s.Items.Add(x);
            }
            return s;
        }

        public static List<Item> Params(List<Tok> t, int from, int to)
        {
            var r = new List<Item>();
            foreach (var it in Split(t, from, to))
            {
                if (it.Count == 0) continue;
                var x = new Item { Name = it[0].T };
                while (it.Count > 1 && it[it.Count - 1].IsAny("OUTPUT", "OUT", "READONLY")) { x.Out |= !it[it.Count - 1].Is("READONLY"); it.RemoveAt(it.Count - 1); }
                int eq = it.FindIndex(y => y.Op("=")), ts = it.Count > 1 && it[1].Is("AS") ? 2 : 1;
                x.Type = TypeText(it, ts, eq < 0 ? it.Count : eq);
                if (eq >= 0) x.Init = it.GetRange(eq + 1, it.Count - eq - 1);
                r.Add(x);
            }
            return r;
        }

        public static ProcDef Proc(List<Tok> t)
        {
            int p = 1; if (t[p].Is("OR")) p += 2; p++;
            var d = new ProcDef { Name = t[p++].T };
            while (p + 1 < t.Count && t[p].Op(".")) { d.Name = t[p + 1].T; p += 2; }
            int a = Find(t, p, t.Count, x => x.Is("AS"));
            if (a < 0) throw new TSqlException(156, "Incorrect syntax in CREATE PROCEDURE " + d.Name + ".");
            int w = Find(t, p, a, x => x.Is("WITH"));
            int e = w < 0 ? a : w;
            d.Ps = p < e && t[p].Op("(") ? Params(t, p + 1, Match(t, p)) : Params(t, p, e);
            d.Body = Parse(t.GetRange(a + 1, t.Count - a - 1));
            return d;
        }

        // ---- dialect rewrites on one statement ----

        public static List<Tok> Rewrite(List<Tok> s, Func<string, bool> strVar, object ident, long rowcount)
        {
            var a = new List<Tok>(s.Count);
            for (int i = 0; i < s.Count; i++)
            {
                Tok t = s[i], n = i + 1 < s.Count ? s[i + 1] : null;
                bool call = n != null && n.Op("(");
                // The dbo or master prefix and the dots after it are dropped, so the name is used
                // unqualified rather than resolved against that schema or database as in SQL
                // Server.
                if ((t.Is("dbo") || t.K == 'q' && t.T.Equals("dbo", StringComparison.OrdinalIgnoreCase) || t.Is("master")) && n != null && n.Op("."))
                {
                    i++; while (i + 1 < s.Count && s[i + 1].Op(".")) i++;
                    continue;
                }
                // ISNULL becomes SQLite's IFNULL, which does not cast the result to the first
                // argument's type as SQL Server's ISNULL does.
                if (t.Is("ISNULL") && call) { a.Add(new Tok("IFNULL", 'w', t.W)); continue; }
                // @@IDENTITY and SCOPE_IDENTITY() both get the same value here, while SQL Server
                // gives them different values when a trigger inserts into another table with an
                // identity column.
                if (t.K == 'v' && (t.T.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) || t.T.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)))
                {
                    a.Add(Lit(t.T.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? ident : rowcount, t.W)); continue;
                }
                if (t.Is("SCOPE_IDENTITY") && call) { a.Add(Lit(ident, t.W)); i += 2; continue; }
                if (t.Is("CONVERT") && call)
                {
                    int c = Find(s, i + 2, s.Count, x => x.Op(","));
                    a.Add(new Tok("convert", 'w', t.W)); a.Add(n); a.Add(new Tok(TypeText(s, i + 2, c), 's', ""));
                    i = c - 1; continue;
                }
                if (t.IsAny("DATEADD", "DATEDIFF") && call && i + 2 < s.Count && s[i + 2].Name)
                {
                    a.Add(t); a.Add(n); a.Add(new Tok(s[i + 2].T.ToLowerInvariant(), 's', "")); i += 2; continue;
                }
                a.Add(t);
            }
            ForXml(a); Top(a); UnionParens(a); Concat(a, strVar);
            return a;
        }

        static Tok Lit(object v, string w) => v is long l ? new Tok(l.ToString(), 'n', w) : new Tok("NULL", 'w', w);

        // STUFF((SELECT ',' + x FROM .. FOR XML PATH('')),1,1,'') -> (SELECT group_concat(x, ',') FROM ..)
        static void ForXml(List<Tok> a)
        {
            for (int i = 0; i + 6 < a.Count; i++)
            {
                if (!(a[i].Is("STUFF") && a[i + 1].Op("(") && a[i + 2].Op("(") && a[i + 3].Is("SELECT") && a[i + 4].K == 's' && a[i + 5].Op("+"))) continue;
                int g = Match(a, i + 2), f = Find(a, i + 4, g, x => x.Is("FOR")), fr = Find(a, i + 4, g, x => x.Is("FROM"));
                if (f < 0 || fr < 0 || !a[f + 1].Is("XML")) continue;
                int ce = Match(a, i + 1);
                var r = new List<Tok> { new Tok("(", 'o', a[i].W), new Tok("SELECT", 'w', ""), new Tok("group_concat", 'w'), new Tok("(", 'o', "") };
                r.AddRange(a.GetRange(i + 6, fr - i - 6));
                r.Add(new Tok(",", 'o', "")); r.Add(a[i + 4]); r.Add(new Tok(")", 'o', ""));
                // group_concat joins the values as they are, whereas SQL Server's FOR XML PATH
                // escapes characters such as & and < in the text.
                r.AddRange(a.GetRange(fr, f - fr)); r.Add(new Tok(")", 'o', ""));
                a.RemoveRange(i, ce - i + 1); a.InsertRange(i, r);
            }
        }

        // SELECT [DISTINCT] TOP n / TOP (n) [PERCENT] -> LIMIT n at the end of that SELECT
        static void Top(List<Tok> a)
        {
            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].Is("SELECT")) continue;
                int j = i + 1; if (j < a.Count && a[j].IsAny("DISTINCT", "ALL")) j++;
                if (j + 1 >= a.Count || !a[j].Is("TOP")) continue;
                int k = j + 1, m = a[k].Op("(") ? Match(a, k) : k;
                var n = a.GetRange(k, m - k + 1); k = m + 1;
                bool pct = k < a.Count && a[k].Is("PERCENT"); if (pct) k++;
                a.RemoveRange(j, k - j);
                int e = Find(a, j, a.Count, x => x.Op(";")), d = 0;
                if (e < 0) for (e = j; e < a.Count; e++) { if (a[e].Op("(")) d++; else if (a[e].Op(")") && --d < 0) break; }
                // With PERCENT, TOP is removed and no LIMIT is added, so all rows come back,
                // unlike SQL Server, which returns that percentage of the rows.
                if (pct) continue;
                n[0] = new Tok(n[0].T, n[0].K, " ");
                a.Insert(e, new Tok("LIMIT", 'w')); a.InsertRange(e + 1, n);
            }
        }

        // ((SELECT ..) UNION ALL (SELECT ..)) -> (SELECT .. UNION ALL SELECT ..): SQLite rejects parenthesised compound members
        static void UnionParens(List<Tok> a)
        {
            for (int i = 0; i + 1 < a.Count; i++)
            {
                if (!a[i].Op("(") || !a[i + 1].Is("SELECT")) continue;
                int m = Match(a, i);
                if (m + 1 < a.Count && a[m + 1].IsAny("UNION", "EXCEPT", "INTERSECT") || i > 0 && a[i - 1].IsAny("UNION", "ALL", "EXCEPT", "INTERSECT"))
                { a.RemoveAt(m); a.RemoveAt(i); i--; }
            }
        }

        // a + b + c -> a || b || c when one operand is a string (literal, CONVERT/CAST to char, string variable, CASE giving strings)
        static void Concat(List<Tok> a, Func<string, bool> strVar)
        {
            for (int i = 1; i < a.Count; i++)
            {
                if (!a[i].Op("+")) continue;
                int ls = OpStart(a, i - 1);
                if (ls < 0) continue;
                var ops = new List<int>(); bool str = Stringy(a, ls, i - 1, strVar); int j = i;
                while (j < a.Count && a[j].Op("+"))
                {
                    int re = OpEnd(a, j + 1); if (re < 0) break;
                    ops.Add(j); str |= Stringy(a, j + 1, re, strVar); j = re + 1;
                }
                // The switch to || depends only on token shape, so two string columns joined with
                // + stay + and SQLite adds them as numbers, whereas SQL Server concatenates them
                // because of their data types.
                if (str) foreach (int o in ops) a[o] = new Tok("||", 'o', a[o].W);
                i = Math.Max(i, j - 1);
            }
        }

        static int OpStart(List<Tok> a, int e)
        {
            Tok t = a[e];
            if (t.Op(")"))
            {
                for (int d = 0; e >= 0; e--) { if (a[e].Op(")")) d++; else if (a[e].Op("(") && --d == 0) break; }
                return e > 0 && a[e - 1].K == 'w' && !a[e - 1].IsAny(NotOperand) ? e - 1 : e;
            }
            if (t.Is("END"))
            {
                for (int d = 0; e >= 0; e--) { if (a[e].Is("END")) d++; else if (a[e].Is("CASE") && --d == 0) return e; }
                return -1;
            }
            if (t.K == 'o' || t.K == 'w' && t.IsAny(NotOperand)) return -1;
            while (e >= 2 && a[e - 1].Op(".") && a[e - 2].Name) e -= 2;
            return e;
        }

        static int OpEnd(List<Tok> a, int s)
        {
            if (s >= a.Count) return -1;
            if (a[s].Op("-") || a[s].Op("+")) s++;
            if (s >= a.Count) return -1;
            if (a[s].Op("(")) return Match(a, s);
            if (a[s].Is("CASE")) { for (int d = 0; s < a.Count; s++) { if (a[s].Is("CASE")) d++; else if (a[s].Is("END") && --d == 0) return s; } return -1; }
            if (a[s].K == 'o' || a[s].K == 'w' && a[s].IsAny(NotOperand)) return -1;
            if (a[s].K == 'w' && s + 1 < a.Count && a[s + 1].Op("(")) return Match(a, s + 1);
            while (s + 2 < a.Count && a[s + 1].Op(".") && (a[s + 2].Name || a[s + 2].Op("*"))) s += 2;
            return s;
        }

        static bool Stringy(List<Tok> a, int s, int e, Func<string, bool> strVar)
        {
            Tok f = a[s];
            if (s == e) return f.K == 's' || f.K == 'v' && strVar(f.T);
            if (f.Is("convert")) return s + 2 < a.Count && a[s + 2].K == 's' && IsCharType(a[s + 2].T);
            if (f.Is("CAST")) { int k = e - 1; while (k > s && !a[k].Is("AS")) k--; return k + 1 < e && IsCharType(a[k + 1].T); }
            if (f.IsAny(StrFuncs)) return true;
            if (f.IsAny("IFNULL", "COALESCE")) return Split(a, s + 2, e).Any(x => x.Count == 1 && x[0].K == 's');
            if (f.Is("CASE") || f.Op("("))
                for (int k = s + 1; k < e; k++)
                    if (a[k].K == 's' && (a[k - 1].IsAny("THEN", "ELSE") || a[k - 1].Op("+") || a[k - 1].Op("||") || a[k + 1].Op("+") || a[k + 1].Op("||"))) return true;
            return false;
        }
    }
}
