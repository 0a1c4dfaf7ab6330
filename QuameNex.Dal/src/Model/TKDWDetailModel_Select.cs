/*
 * Has the same members and TableName as TKDWDetailModel, except that dwNo is typed as a string.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKDWDetail")]
    public class TKDWDetailModel_Select
    {
        public int dwdID { get; set; }
        public int dwmID { get; set; }
        public string dwmName { get; set; }
        /// <summary>
        /// As a string, dwNo takes any text, where the int version in TKDWDetailModel needs a
        /// number.
        /// </summary>
        public string dwNo { get; set; }
        public string dw01 { get; set; }
        public string dw02 { get; set; }
        public string dw03 { get; set; }
        public string dw04 { get; set; }
        public string dw05 { get; set; }
        public string dw06 { get; set; }
        public string dw07 { get; set; }
        public string dw08 { get; set; }
    }
}
