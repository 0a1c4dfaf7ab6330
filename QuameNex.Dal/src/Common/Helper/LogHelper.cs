/*
 * Exposes two log4net loggers, "logger" and "logger_Face", looked up in this assembly's
 * repository, plus a formatter that builds lines such as 【Save】done [Employee].
 */
using log4net;

namespace QuameNex.Common
{
    /// <summary>
    /// log4net 日志，配置由宿主程序加载
    /// </summary>
    public static class LogHelper
    {
        public static readonly ILog logger = LogManager.GetLogger(typeof(LogHelper).Assembly, "logger");
        public static readonly ILog logger_Face = LogManager.GetLogger(typeof(LogHelper).Assembly, "logger_Face");

        public static string FormatMsgWithTitle(string title, string message, string source)
        {
            return string.Format("【{0}】{1} [{2}]", title, message, source);
        }
    }
}
