/*
 * Forwards to StringHelper.MD5string, returning the same lowercase hex MD5 digest.
 */
namespace QuameNex.Common
{
    public static class clsEncrypt
    {
        /// <summary>MD5，32 位小写十六进制</summary>
        public static string GetMD5Hash(string str)
        {
            return StringHelper.MD5string(str);
        }
    }
}
