namespace QuameNex.Access684.Model.Enums
{
    /// <summary>
    /// 设备命令类型
    /// </summary>
    public enum DeviceCommandType
    {
        /// <summary>
        /// 增加权限
        /// </summary>
        AddPerms = 1
    }
}
