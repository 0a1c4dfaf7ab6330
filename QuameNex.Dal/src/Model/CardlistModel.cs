/*
 * Maps Cardlist, the table EmployeeDal queries for a fallback CardNo. Each row pairs a CardID with
 * its CardNo, plus a card type, several status flags, and lock and unlock dates kept as strings.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("Cardlist")]
    public class CardlistModel
    {
        public int ID { get; set; }
        public string CardID { get; set; }
        public string CardNo { get; set; }
        public int CardType { get; set; }
        public bool IsSend { get; set; }
        public bool IsLoss { get; set; }
        public bool IsDmg { get; set; }
        public bool ISAccess { get; set; }
        public bool IsTKSended { get; set; }
        public string LockDate { get; set; }
        public string UnlockDate { get; set; }
    }
}
