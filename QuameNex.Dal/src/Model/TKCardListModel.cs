/*
 * Ties a CardNo to a DeviceID and a CompetenceGroupID in TKCardList.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKCardList")]
    public class TKCardListModel
    {
        public int ID { get; set; }
        public string CardNo { get; set; }
        public int DeviceID { get; set; }
        public int CompetenceGroupID { get; set; }
    }
}
