namespace QuameNex.Model
{
    /// <summary>
    /// 权限是否待下发（IsDownload 列）
    /// </summary>
    public enum Download
    {
        YesDowload = 1
    }
}
