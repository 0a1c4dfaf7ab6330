/*
 * Generates time-stamped codes, computes MD5 hex digests of UTF-8 text, and splits strings while
 * dropping empty pieces.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace QuameNex.Common
{
    public static class StringHelper
    {
        private static int _seq;

        /// <summary>生成编号：yyMMddHHmmss + 3 位流水号</summary>
        public static string CreateIDCode()
        {
            // Interlocked keeps the counter consistent across threads. The suffix wraps every 1000
            // calls and is not reset each second, e.g. call 1001 gets 001.
            int n = Interlocked.Increment(ref _seq) % 1000;
            return DateTime.Now.ToString("yyMMddHHmmss") + n.ToString("D3");
        }

        /// <summary>MD5，32 位小写十六进制</summary>
        public static string MD5string(string str)
        {
            using (var md5 = MD5.Create())
            {
                // A null string hashes the same as an empty string.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? string.Empty));
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>按分隔符拆分，去掉空项</summary>
        public static string[] SplitString(string str, string separator)
        {
            if (string.IsNullOrEmpty(str)) return new string[0];
            return str.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
