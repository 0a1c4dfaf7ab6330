/*
 * A FaceDevAreas row with ID, Name, PID and TreeLevel; the class links no rows and checks no
 * levels.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("FaceDevAreas")]
    public class FaceAreaModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int PID { get; set; }
        public int TreeLevel { get; set; }
    }
}
