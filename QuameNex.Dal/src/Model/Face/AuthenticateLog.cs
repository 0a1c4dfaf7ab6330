/*
 * Maps one FaceDevAuthenticateLog row using its mixed snake_case and camelCase names as they
 * stand. Every field except the two ids is a string.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Face
{
    /// <summary>
    /// 人证核验记录
    /// </summary>
    [TableName("FaceDevAuthenticateLog")]
    public class AuthenticateLog
    {
        public int Id { get; set; }
        public int recordId { get; set; }
        public string user_name { get; set; }
        public string user_sex { get; set; }
        public string user_id { get; set; }
        public string user_nation { get; set; }
        /// <summary>
        /// user_birth, validity_time and verity_time are strings, so sorting or comparing them
        /// depends on their text format.
        /// </summary>
        public string user_birth { get; set; }
        public string validity_time { get; set; }
        public string user_address { get; set; }
        public string verity_type { get; set; }
        public string verity_result { get; set; }
        public string verity_time { get; set; }
        /// <summary>
        /// The two photos are strings here, not byte arrays like the photos in EmployeeUpdateModel.
        /// </summary>
        public string user_photo { get; set; }
        public string verity_photo { get; set; }
        public string deviceName { get; set; }
        public string doorName { get; set; }
    }
}
