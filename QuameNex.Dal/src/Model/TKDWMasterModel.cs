/*
 * Pairs a dwmID with a dwmName; both TKDWDetail models repeat these two fields.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKDWMaster")]
    public class TKDWMasterModel
    {
        public int dwmID { get; set; }
        public string dwmName { get; set; }
    }
}
