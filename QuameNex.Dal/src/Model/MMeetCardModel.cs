/*
 * Pairs a MeetNo with a CardID in m_MeetCard; both are strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("m_MeetCard")]
    public class MMeetCardModel
    {
        public string MeetNo { get; set; }
        public string CardID { get; set; }
    }
}
