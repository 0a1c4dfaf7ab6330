/*
 * String helpers: a right-hand substring and an increment for zero-padded number strings.
 */
namespace QuameNex.Common
{
    public static class TString
    {
        /// <summary>取右边 length 个字符</summary>
        public static string right(string str, int length)
        {
            if (str == null) return string.Empty;
            return str.Length <= length ? str : str.Substring(str.Length - length);
        }

        /// <summary>数字串加 1，保持位数，如 "0009" → "0010"</summary>
        public static string numIncre(string num)
        {
            long n;
            // Unparseable or null input counts as 0, so "abc" gives "001". Padding only widens, so
            // "99" gives "100".
            long.TryParse(num, out n);
            return (n + 1).ToString().PadLeft((num ?? string.Empty).Length, '0');
        }
    }
}
