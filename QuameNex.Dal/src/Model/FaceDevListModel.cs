/*
 * Holds one QuameNex_FaceDevList row: device IP, name and type, CommunicatePwd, HQDevId, and
 * NetMask and NetGate, all as plain auto-properties.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_FaceDevList")]
    public class FaceDevListModel
    {
        public int ID { get; set; }
        public string DevIP { get; set; }
        public string DevName { get; set; }
        public string DevType { get; set; }
        public string CommunicatePwd { get; set; }
        public int HQDevId { get; set; }
        public string NetMask { get; set; }
        public string NetGate { get; set; }
    }
}
