/*
 * Carries SN, CardID and CardNum strings and, unlike the other models here, has no TableName
 * attribute.
 */
namespace QuameNex.Model
{
    /// <summary>
    /// 实时监控读卡信息
    /// </summary>
    public class ReadMonitorModel
    {
        public string SN { get; set; }
        public string CardID { get; set; }
        public string CardNum { get; set; }
    }
}
