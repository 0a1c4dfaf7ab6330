/*
 * Thin readers over appSettings; missing keys give empty strings or false, and flags accept
 * true/false or numbers through ConvertHelper.ToBool.
 */
using System.Configuration;

namespace QuameNex.Common
{
    /// <summary>
    /// 读取 appSettings
    /// </summary>
    public static class ConfigHelper
    {
        public static string GetValue(string key)
        {
            // Null when the key is absent.
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>人员默认开门密码</summary>
        public static string EmployeePwd
        {
            get { return GetValue("EmployeePwd") ?? string.Empty; }
        }

        /// <summary>开门属性版本，含 "1" 时生成权限组子表1编号</summary>
        public static string GetOpenAttrVersion
        {
            get { return GetValue("OpenAttrVersion") ?? string.Empty; }
        }

        /// <summary>布防版</summary>
        public static bool IsArmingVersion()
        {
            // E.g. "1" or "True" enable it; "0", unparsable text or a missing key disable it.
            return ConvertHelper.ToBool(GetValue("IsArmingVersion"), false);
        }

        /// <summary>银行版</summary>
        public static bool IsBankingVersion()
        {
            return ConvertHelper.ToBool(GetValue("IsBankingVersion"), false);
        }
    }
}
