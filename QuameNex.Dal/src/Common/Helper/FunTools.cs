/*
 * Converts a decimal card number into the 8-digit hex card ID the device uses by packing three
 * decimal fields into one 32-bit value.
 */
namespace QuameNex.Common
{
    public static class FunTools
    {
        /// <summary>
        /// 卡号（11 位：3 位区号≤255 + 3 位楼层≤255 + 5 位序号≤65535，不足 11 位左补 0）
        /// 转成设备用的 8 位十六进制，例如 "00000200037" → "00020025"；格式不符返回空串
        /// </summary>
        public static string GenerateCardID(this string cardId)
        {
            string s = (cardId ?? string.Empty).Trim();
            if (s.Length == 0 || s.Length > 11) return string.Empty;
            foreach (char c in s)
                if (c < '0' || c > '9') return string.Empty;
            s = s.PadLeft(11, '0');
            uint region = uint.Parse(s.Substring(0, 3)), floor = uint.Parse(s.Substring(3, 3)), pos = uint.Parse(s.Substring(6, 5));
            // These limits keep the three fields from overlapping in the packed value: bits 24–31,
            // 16–23 and 0–15.
            if (region > 255 || floor > 255 || pos > 65535) return string.Empty;
            return ((region << 24) | (floor << 16) | pos).ToString("X8");
        }
    }
}
