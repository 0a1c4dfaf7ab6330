using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKLogList")]
    public class TKLogListModel
    {
        public int ID { get; set; }
    }
}
