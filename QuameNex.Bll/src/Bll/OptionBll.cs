/*
 * Reads single values from the Options table through the shared DataBaseCom._db connection,
 * passing the key as a parameter.
 */
using System;
using QuameNex.Common.Data;

namespace QuameNex.Bll
{
    /// <summary>
    /// 系统选项（Options 表：f_option / f_Value）
    /// </summary>
    public static class OptionBll
    {
        /// <summary>
        /// 按键读取选项值，无此键时返回空串
        /// </summary>
        public static string Get(string key)
        {
            object v = DataBaseCom._db.ExecuteScalar("SELECT f_Value FROM Options WHERE f_option=@Key", new { Key = key });
            // A NULL stored value also yields an empty string.
            return v == null || v == DBNull.Value ? "" : v.ToString();
        }
    }
}
