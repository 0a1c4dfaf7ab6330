/*
 * Extension-method wrappers over ConvertHelper, plus small string, byte and file helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace QuameNex.Common
{
    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class ExtendHelper
    {
        public static int GetInt(this object obj, int defaultValue = 0)
        {
            return ConvertHelper.ToInt32(obj, defaultValue);
        }

        public static int ToInt32(this object obj, int defaultValue = 0)
        {
            return ConvertHelper.ToInt32(obj, defaultValue);
        }

        public static bool ToBool(this object obj, bool defaultValue = false)
        {
            return ConvertHelper.ToBool(obj, defaultValue);
        }

        public static DateTime ToDateTime(this object obj)
        {
            return ConvertHelper.ToDateTime(obj);
        }

        /// <summary>null/DBNull 返回 defaultValue</summary>
        public static string ToString(this object obj, string defaultValue)
        {
            // Types with their own ToString(string), such as int, use that instance method instead
            // of this one, so 5.ToString("x") formats rather than defaulting.
            return ConvertHelper.ToString(obj, defaultValue);
        }

        public static string ConvertString<T>(this IEnumerable<T> list, string separator)
        {
            // Null elements become empty strings; a null list throws.
            return string.Join(separator, list);
        }

        public static byte[] ToByteArray(this string str)
        {
            // Null is encoded as zero bytes rather than throwing.
            return Encoding.UTF8.GetBytes(str ?? string.Empty);
        }

        public static bool IsNumeric(this string str)
        {
            // Accepts an optional sign and a decimal point with digits on both sides: "-3.5"
            // passes, while ".5", "1e3" and "1,000" fail.
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[+-]?\d+(\.\d+)?$");
        }

        /// <summary>字节写成文件 path+fileName（目录不存在则创建），空数据或失败返回 false</summary>
        public static bool ToFile(byte[] bytes, string path, string fileName)
        {
            if (bytes == null || bytes.Length == 0) return false;
            try
            {
                if (!string.IsNullOrEmpty(path)) Directory.CreateDirectory(path);
                // path and fileName are joined by plain concatenation, so path needs a trailing
                // separator, e.g. "out/" + "a.bin"; an existing file is overwritten.
                File.WriteAllBytes((path ?? string.Empty) + fileName, bytes);
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false; nothing is rethrown.
                LogHelper.logger.Error(ex);
                return false;
            }
        }
    }
}
