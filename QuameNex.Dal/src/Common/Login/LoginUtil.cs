namespace QuameNex.Model
{
    /// <summary>
    /// 当前登录信息，由宿主程序登录后设置
    /// </summary>
    public class LoginUtil
    {
        /// <summary>当前登录用户</summary>
        public static User _user;
        /// <summary>当前用户的角色ID</summary>
        public static int roleID;
        /// <summary>是否启用身份验证码生成卡号</summary>
        public static bool IsUseIDCode;
    }
}

namespace QuameNex.Access684
{
    // DeviceListBll 未引用 QuameNex.Model，在此可见同一份登录信息
    public class LoginUtil : global::QuameNex.Model.LoginUtil
    {
    }
}
