/*
 * Row class for table XLinePoint; each row names a point with an integer PointTime under a LineID
 * and LineName.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("XLinePoint")]
    public class XLinePointModel
    {
        public int ID { get; set; }
        public int LineID { get; set; }
        public string LineName { get; set; }
        public string PointName { get; set; }
        public int PointTime { get; set; }
    }
}
