namespace QuameNex.Common
{
    /// <summary>
    /// ConvertHelper.ToString 的字符处理方式
    /// </summary>
    public enum CharOption
    {
        None,
        Trim
    }
}
