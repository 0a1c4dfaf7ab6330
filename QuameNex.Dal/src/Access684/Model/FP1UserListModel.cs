/*
 * Link row pairing a UserID with a DevID, with no id of its own.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 指纹机用户
    /// </summary>
    [TableName("FP1UserList")]
    public class FP1UserListModel
    {
        public int UserID { get; set; }
        public int DevID { get; set; }
    }
}
