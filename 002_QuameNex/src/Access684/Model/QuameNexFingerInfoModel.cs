using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 指纹用户
    /// </summary>
    [TableName("QuameNex_FingerInfo")]
    public class QuameNexFingerInfoModel
    {
        public int UserID { get; set; }
        public int EmpID { get; set; }
        public int DevID { get; set; }
    }
}
