/*
 * Holds an operation's success flag, data and message, and renders itself as JSON through
 * JSONhelper.ToJson.
 */
namespace QuameNex.Common
{
    /// <summary>
    /// 操作结果，ToString() 输出 json
    /// </summary>
    public class JsonMessage
    {
        public bool Success { get; set; }
        public string Data { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return JSONhelper.ToJson(this);
        }
    }
}
