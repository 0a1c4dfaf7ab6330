/*
 * One Park_InOutRecord row with park, plate and car type. The remaining fields form an in_ group
 * and an out_ group, each with time, channel, remark and image.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_InOutRecord")]
    public class IORecordModel
    {
        public int Id { get; set; }
        public string park_id { get; set; }
        public string car_number { get; set; }
        public int car_type { get; set; }
        public string in_time { get; set; }
        public string in_channel { get; set; }
        /// <summary>
        /// Only the entry side has in_channel_id and in_optname; the out_ group has no matching
        /// fields.
        /// </summary>
        public string in_channel_id { get; set; }
        public string in_optname { get; set; }
        public string in_Remark { get; set; }
        public string in_image { get; set; }
        /// <summary>
        /// The out_ fields are plain strings that stay null until set.
        /// </summary>
        public string out_time { get; set; }
        public string out_channel { get; set; }
        public string out_Remark { get; set; }
        public string out_image { get; set; }
    }
}
