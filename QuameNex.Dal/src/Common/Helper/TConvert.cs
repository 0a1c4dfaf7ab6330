/*
 * Converts hex text into bytes two characters at a time, ignoring spaces. An odd trailing
 * character is dropped, e.g. "0A1" gives {0x0A}.
 */
using System;

namespace QuameNex.Common
{
    public static class TConvert
    {
        /// <summary>十六进制串转字节，如 "0A1B" → {0x0A,0x1B}；空串返回空数组</summary>
        public static byte[] hexToBytes(string hex)
        {
            hex = (hex ?? string.Empty).Replace(" ", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
