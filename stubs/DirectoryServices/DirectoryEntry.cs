// Stand-in for System.DirectoryServices: DirectoryEntry and its properties, the directory read from the JSON file named by the entry's path.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace System.DirectoryServices
{
    [Flags]
    public enum AuthenticationTypes { None = 0, Secure = 1 }

    public class DirectoryEntry
    {
        private readonly string _path;

        /// <summary>
        /// The username and password are ignored and nothing is contacted here, unlike
        /// System.DirectoryServices, which uses them to bind to the directory server.
        /// </summary>
        public DirectoryEntry(string path, string username, string password)
        {
            _path = path;
            Properties = new PropertyCollection();
        }

        internal DirectoryEntry(PropertyCollection properties) { Properties = properties; }

        public AuthenticationTypes AuthenticationType { get; set; }

        public PropertyCollection Properties { get; }

        /// <summary>
        /// Reads and parses the file but discards the entries, so Properties stays as it was; the
        /// real RefreshCache loads this entry's attributes into its property cache.
        /// </summary>
        public void RefreshCache() { Load(); }

        // The file: a JSON array of entries, each an object of attribute name -> value or array of values.
        internal List<DirectoryEntry> Load()
        {
            string file = _path ?? throw new InvalidOperationException("The DirectoryEntry has no path.");
            if (file.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase)) file = file.Substring(7);
            using var doc = JsonDocument.Parse(File.ReadAllText(Path.GetFullPath(file, AppContext.BaseDirectory)));
            var result = new List<DirectoryEntry>();
            foreach (var item in doc.RootElement.EnumerateArray())
            {
                var props = new PropertyCollection();
                foreach (var p in item.EnumerateObject())
                {
                    var values = p.Value.ValueKind == JsonValueKind.Array ? p.Value.EnumerateArray().ToArray() : new[] { p.Value };
                    props.Values[p.Name] = values.Select(v => ToValue(p.Name, v.ToString())).ToArray();
                }
                result.Add(new DirectoryEntry(props));
            }
            return result;
        }

        private static object ToValue(string name, string s)
        {
            if (name.Equals("objectGUID", StringComparison.OrdinalIgnoreCase)) return Guid.Parse(s).ToByteArray();
            if (name.Equals("whenChanged", StringComparison.OrdinalIgnoreCase) || name.Equals("whenCreated", StringComparison.OrdinalIgnoreCase)) return ParseTime(s);
            return s;
        }

        // Generalized time (yyyyMMddHHmmss[.f]Z, taken as UTC) or any date DateTime can parse.
        internal static DateTime ParseTime(string s)
        {
            var style = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            return s.Length >= 14 && s.Take(14).All(char.IsDigit)
                ? DateTime.ParseExact(s.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, style)
                : DateTime.Parse(s, CultureInfo.InvariantCulture, style);
        }
    }

    public class PropertyCollection
    {
        internal readonly Dictionary<string, object[]> Values = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(Values.TryGetValue(propertyName, out var v) ? v : new object[0]); }
        }
    }

    public class PropertyValueCollection
    {
        private readonly object[] _values;

        internal PropertyValueCollection(object[] values) { _values = values; }

        public object Value
        {
            get { return _values.Length == 0 ? null : _values.Length == 1 ? _values[0] : _values.ToArray(); }
        }
    }
}
