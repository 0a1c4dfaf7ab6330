/*
 * Lenient conversions that return a default instead of throwing on null, DBNull or unparsable
 * input; ExtendHelper exposes them as extension methods.
 */
using System;

namespace QuameNex.Common
{
    /// <summary>
    /// 类型转换，转换失败返回默认值
    /// </summary>
    public static class ConvertHelper
    {
        private static bool IsNull(object obj)
        {
            return obj == null || obj is DBNull;
        }

        public static int ToInt32(object obj, int defaultValue = 0)
        {
            if (IsNull(obj)) return defaultValue;
            // Non-string convertibles go through Convert, so 2.5 rounds to even and gives 2 and
            // overflow falls back to the default; strings are trimmed and must be whole numbers,
            // so "2.5" gives the default.
            if (!(obj is string) && obj is IConvertible)
            {
                try { return Convert.ToInt32(obj); }
                catch { return defaultValue; }
            }
            int r;
            return int.TryParse(obj.ToString().Trim(), out r) ? r : defaultValue;
        }

        public static bool ToBool(object obj, bool defaultValue = false)
        {
            if (IsNull(obj)) return defaultValue;
            if (obj is bool b) return b;
            string s = obj.ToString().Trim();
            bool r;
            // When bool parsing fails any number counts: "0" is false, "2" or "-1" true; other
            // text gives the default.
            if (bool.TryParse(s, out r)) return r;
            decimal n;
            return decimal.TryParse(s, out n) ? n != 0 : defaultValue;
        }

        /// <summary>转换失败返回 DateTime.MinValue</summary>
        public static DateTime ToDateTime(object obj)
        {
            if (IsNull(obj)) return DateTime.MinValue;
            if (obj is DateTime d) return d;
            DateTime r;
            // Text is parsed with the current culture's date settings.
            return DateTime.TryParse(obj.ToString().Trim(), out r) ? r : DateTime.MinValue;
        }

        public static string ToString(object obj)
        {
            return ToString(obj, string.Empty);
        }

        public static string ToString(object obj, string defaultValue, CharOption option = CharOption.None)
        {
            string s = IsNull(obj) ? defaultValue : obj.ToString();
            // Trimming happens only when requested and the result is not null, since defaultValue
            // may be null.
            return option == CharOption.Trim && s != null ? s.Trim() : s;
        }

        /// <summary>十进制数字串转十六进制（大写），左补 0 到 length 位；不是数字返回空串</summary>
        public static string ToHex(string value, int length)
        {
            ulong n;
            // Example: ("255", 4) gives "00FF"; negative or decimal text is not a ulong and gives
            // ""; PadLeft never shortens a longer result.
            if (!ulong.TryParse((value ?? string.Empty).Trim(), out n)) return string.Empty;
            return n.ToString("X").PadLeft(length, '0');
        }
    }
}
