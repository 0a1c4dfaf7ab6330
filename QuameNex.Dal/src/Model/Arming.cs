namespace QuameNex.Model
{
    /// <summary>
    /// 布防标记（Arming 列，未布防为 0）
    /// </summary>
    public enum Arming
    {
        Setup = 1
    }
}
