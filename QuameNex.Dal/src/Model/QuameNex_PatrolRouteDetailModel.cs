/*
 * Holds a PR_ID, a PointID and a SortNo for each ID in QuameNex_PatrolRouteDetail.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_PatrolRouteDetail")]
    public class QuameNex_PatrolRouteDetailModel
    {
        public int ID { get; set; }
        public int PR_ID { get; set; }
        public int PointID { get; set; }
        public int SortNo { get; set; }
    }
}
