namespace QuameNex.Model
{
    /// <summary>
    /// 字典项状态（Sys_Dics.Status）
    /// </summary>
    public enum StatusEnum
    {
        Normal = 1
    }
}
