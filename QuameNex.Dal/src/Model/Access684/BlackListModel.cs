/*
 * Maps BlackList rows: an ObjectId or CardID with a remark, the creator's user ID and the creation
 * time.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model.Access684
{
    /// <summary>
    /// 黑名单
    /// </summary>
    [TableName("BlackList")]
    public class BlackListModel
    {
        public int Id { get; set; }
        public string ObjectId { get; set; }
        public string CardID { get; set; }
        public string Remark { get; set; }
        public int CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
