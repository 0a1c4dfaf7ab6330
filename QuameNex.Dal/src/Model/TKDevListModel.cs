/*
 * Pairs a ContrlID with a MacID, both strings, in TKDevList.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKDevList")]
    public class TKDevListModel
    {
        public string ContrlID { get; set; }
        public string MacID { get; set; }
    }
}
