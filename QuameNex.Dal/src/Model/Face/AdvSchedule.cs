/*
 * Describes a FaceDevAdvSchedule row: a named schedule whose start and end dates are strings, plus
 * an int ContentType and text and image fields.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Face
{
    [TableName("FaceDevAdvSchedule")]
    public class AdvSchedule
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public int ContentType { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
    }
}
