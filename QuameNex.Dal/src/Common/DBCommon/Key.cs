namespace QuameNex.Dal.DBCommon
{
    /// <summary>
    /// 数据库字段默认值
    /// </summary>
    public static class Key
    {
        /// <summary>门锁驱动时间（秒），新建门默认 3</summary>
        public const int DoorListDriveTime = 3;
    }
}
