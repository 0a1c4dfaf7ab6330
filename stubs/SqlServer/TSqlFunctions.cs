// Stand-in for SQL Server: the T-SQL built-in functions this project calls, registered on SQLite for TSqlEngine.
using System;
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace QuameNex.Stubs.SqlServer
{
    static class TSqlFunctions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Fmt(DateTime d)
        {
            string s = d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
            return s.EndsWith(".000") ? s.Substring(0, 19) : s;
        }

        static bool Null(object v) => v == null || v is DBNull;
        static string Str(object v) => v is string s ? s : v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, Inv);
        static bool Date(object v, out DateTime d) { d = default; return v is string s && DateTime.TryParse(s, Inv, DateTimeStyles.None, out d); }

        public static void Register(SqliteConnection c)
        {
            // getdate and sysdatetime return text with millisecond precision and drop a ".000"
            // ending in this stub, whereas SQL Server returns datetime and datetime2 values, the
            // latter with seven fractional digits.
            c.CreateFunction("getdate", () => Fmt(DateTime.Now));
            c.CreateFunction("sysdatetime", () => Fmt(DateTime.Now));
            c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
            c.CreateFunction<object, object, object>("charindex", (n, h) => CharIndex(n, h, 1L));
            c.CreateFunction<object, object, object, object>("charindex", CharIndex);
            // Non-binary values, numbers included, are counted here at two bytes per character, so
            // varchar text and numeric values do not get the byte counts SQL Server gives them.
            c.CreateFunction<object, object>("datalength", v => Null(v) ? DBNull.Value : (object)(long)(v is byte[] b ? b.Length : Encoding.Unicode.GetByteCount(Str(v))));
            c.CreateFunction<object, long>("isnumeric", v => v is long || v is double || v is string s && double.TryParse(s.Trim(), NumberStyles.Any, Inv, out _) ? 1L : 0L);
            c.CreateFunction<object, object>("len", v => Null(v) ? DBNull.Value : (object)(long)Str(v).TrimEnd(' ').Length);
            c.CreateFunction<object, object, object, object, object>("stuff", Stuff);
            c.CreateFunction<string, object, object>("convert", (t, v) => ConvertTo(t, v, DBNull.Value));
            c.CreateFunction<string, object, object, object>("convert", ConvertTo);
            c.CreateFunction<string, object, object, object>("dateadd", DateAdd);
            c.CreateFunction<string, object, object, object>("datediff", DateDiff);
        }

        static object CharIndex(object n, object h, object start)
        {
            if (Null(n) || Null(h)) return DBNull.Value;
            int s = Math.Max(0, Convert.ToInt32(start, Inv) - 1); string hs = Str(h);
            // Matching here is always ordinal and case-insensitive, whereas SQL Server follows the
            // collation.
            return s > hs.Length ? 0L : (long)(hs.IndexOf(Str(n), s, StringComparison.OrdinalIgnoreCase) + 1);
        }

        static object Stuff(object v, object start, object len, object rep)
        {
            if (Null(v) || Null(start) || Null(len)) return DBNull.Value;
            string s = Str(v); int i = Convert.ToInt32(start, Inv), n = Convert.ToInt32(len, Inv);
            if (i < 1 || i > s.Length || n < 0) return DBNull.Value;
            return s.Remove(i - 1, Math.Min(n, s.Length - i + 1)).Insert(i - 1, Null(rep) ? "" : Str(rep));
        }

        static object ConvertTo(string type, object v, object style)
        {
            if (Null(v)) return DBNull.Value;
            string t = type.ToLowerInvariant(), b = t.Split('(')[0].Trim();
            if (TSql.IsCharType(t))
            {
                string s;
                if (!Null(style) && Date(v, out DateTime d))
                    switch (Convert.ToInt32(style, Inv))
                    {
                        case 20: case 120: s = d.ToString("yyyy-MM-dd HH:mm:ss", Inv); break;
                        case 21: case 121: s = d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv); break;
                        case 23: s = d.ToString("yyyy-MM-dd", Inv); break;
                        case 111: s = d.ToString("yyyy/MM/dd", Inv); break;
                        case 112: s = d.ToString("yyyyMMdd", Inv); break;
                        case 8: case 108: s = d.ToString("HH:mm:ss", Inv); break;
                        default: s = Str(v); break;
                    }
                else s = v is double x ? x.ToString("0.##############", Inv) : Str(v);
                int p = t.IndexOf('('), n = 30;
                if (p > 0 && !t.Contains("max")) int.TryParse(t.Substring(p + 1).TrimEnd(')', ' '), out n);
                return t.Contains("max") || s.Length <= n ? s : s.Substring(0, n);
            }
            switch (b)
            {
                case "int": case "bigint": case "smallint": case "tinyint":
                    // A string such as '1.5' is truncated to 1 here, where SQL Server fails the
                    // conversion to an integer type.
                    return v is string si ? (object)(long)decimal.Parse(si.Trim(), NumberStyles.Float, Inv) : Convert.ToInt64(v is double dv ? Math.Truncate(dv) : v, Inv);
                case "bit": return v is string sb ? (sb == "0" || sb.Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : 1L) : Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
                case "decimal": case "numeric": case "float": case "real": case "money":
                    // Exact numeric types come back as double here, not as SQL Server's
                    // fixed-scale decimal.
                    return v is string sd ? double.Parse(sd.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);
                case "date": return Date(v, out DateTime dd) ? dd.ToString("yyyy-MM-dd", Inv) : v;
                case "datetime": case "smalldatetime": case "datetime2": return Date(v, out DateTime dt) ? Fmt(dt) : v;
            }
            return v;
        }

        static object DateAdd(string part, object n, object v)
        {
            if (Null(n) || !Date(v, out DateTime d)) return DBNull.Value;
            int k = Convert.ToInt32(n, Inv);
            switch (part)
            {
                case "year": case "yy": case "yyyy": d = d.AddYears(k); break;
                case "month": case "mm": case "m": d = d.AddMonths(k); break;
                case "week": case "wk": case "ww": d = d.AddDays(7 * k); break;
                case "hour": case "hh": d = d.AddHours(k); break;
                case "minute": case "mi": case "n": d = d.AddMinutes(k); break;
                case "second": case "ss": case "s": d = d.AddSeconds(k); break;
                // Date parts not listed, such as quarter or millisecond, add days here, unlike SQL
                // Server.
                default: d = d.AddDays(k); break;
            }
            return Fmt(d);
        }

        static object DateDiff(string part, object a, object b)
        {
            if (!Date(a, out DateTime x) || !Date(b, out DateTime y)) return DBNull.Value;
            switch (part)
            {
                case "year": case "yy": case "yyyy": return (long)(y.Year - x.Year);
                case "month": case "mm": case "m": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                case "hour": case "hh": return Ticks(x, y, TimeSpan.TicksPerHour);
                case "minute": case "mi": case "n": return Ticks(x, y, TimeSpan.TicksPerMinute);
                case "second": case "ss": case "s": return Ticks(x, y, TimeSpan.TicksPerSecond);
                default: return Ticks(x, y, TimeSpan.TicksPerDay);
            }
        }

        static long Ticks(DateTime x, DateTime y, long unit) => (y.Ticks - y.Ticks % unit - (x.Ticks - x.Ticks % unit)) / unit;
    }
}
