// Stand-in for System.DirectoryServices: DirectorySearcher over the entries of the directory file, evaluating LDAP filters (&, |, !, =, >=, <=, =*).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices
{
    public class DirectorySearcher
    {
        private readonly DirectoryEntry _root;

        public DirectorySearcher(DirectoryEntry searchRoot) { _root = searchRoot; }

        public string Filter { get; set; } = "(objectClass=*)";

        public SearchResultCollection FindAll()
        {
            string f = Filter.Trim();
            if (!f.StartsWith("(")) f = "(" + f + ")";
            int i = 0;
            var match = Parse(f, ref i);
            if (i != f.Length) throw new ArgumentException("Bad search filter: " + Filter);
            return new SearchResultCollection(_root.Load().Where(e => match(e.Properties)).Select(e => new SearchResult(e)).ToList());
        }

        private static Func<PropertyCollection, bool> Parse(string f, ref int i)
        {
            if (i >= f.Length || f[i] != '(') throw new ArgumentException("Bad search filter: " + f);
            char op = f[++i];
            Func<PropertyCollection, bool> result;
            if (op == '&' || op == '|' || op == '!')
            {
                i++;
                var parts = new List<Func<PropertyCollection, bool>>();
                while (i < f.Length && f[i] == '(') parts.Add(Parse(f, ref i));
                if (op == '&') result = e => parts.All(p => p(e));
                else if (op == '|') result = e => parts.Any(p => p(e));
                else if (parts.Count == 1) result = e => !parts[0](e);
                else throw new ArgumentException("Bad search filter: " + f);
            }
            else
            {
                int end = f.IndexOf(')', i), eq = f.IndexOf('=', i);
                if (end < 0 || eq < 0 || eq > end) throw new ArgumentException("Bad search filter: " + f);
                string attr = f.Substring(i, eq - i).Trim(), value = f.Substring(eq + 1, end - eq - 1);
                i = end;
                int sign = attr.EndsWith(">") ? 1 : attr.EndsWith("<") ? -1 : 0;
                // An approximate match (~=) is treated as plain equality here, whereas an LDAP
                // server applies its own approximate matching.
                if (sign != 0 || attr.EndsWith("~")) attr = attr.Substring(0, attr.Length - 1);
                // Only a bare * (presence) is accepted: any other value containing * throws
                // NotSupportedException in this stub, while System.DirectoryServices hands
                // substring filters such as (cn=ab*) to the server.
                if (sign == 0 && value == "*") result = e => e.Values.TryGetValue(attr, out var v) && v.Length > 0;
                else if (value.Contains('*')) throw new NotSupportedException("Substring filters are not supported: " + f);
                else result = e => e.Values.TryGetValue(attr, out var v) && v.Any(x =>
                {
                    int c = x is DateTime d ? d.CompareTo(DirectoryEntry.ParseTime(value)) : string.Compare(x.ToString(), value, StringComparison.OrdinalIgnoreCase);
                    return sign == 0 ? c == 0 : sign * c >= 0;
                });
            }
            if (i >= f.Length || f[i] != ')') throw new ArgumentException("Bad search filter: " + f);
            i++;
            return result;
        }
    }

    public class SearchResultCollection : IEnumerable
    {
        private readonly List<SearchResult> _results;

        internal SearchResultCollection(List<SearchResult> results) { _results = results; }

        public IEnumerator GetEnumerator() { return _results.GetEnumerator(); }
    }

    public class SearchResult
    {
        private readonly DirectoryEntry _entry;

        internal SearchResult(DirectoryEntry entry) { _entry = entry; }

        public DirectoryEntry GetDirectoryEntry() { return _entry; }
    }
}
