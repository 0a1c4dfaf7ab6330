/*
 * Row of FP1Device; a device is known by its IP, area code and MacID, with no numeric id column.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 指纹机
    /// </summary>
    [TableName("FP1Device")]
    public class FP1DeviceModel
    {
        public string DevIP { get; set; }
        public int AreaCode { get; set; }
        public string MacID { get; set; }
    }
}
