/*
 * Maps EmapTreeCai rows forming a map tree: each map names its background file and its parent
 * through MapparentID, with SortNum for ordering.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("EmapTreeCai")]
    public class EmapTreeCaiModel
    {
        public int MapID { get; set; }
        public int Mapno { get; set; }
        public string Mapname { get; set; }
        public string Mapbackfile { get; set; }
        public int MapparentID { get; set; }
        public string Mapparentname { get; set; }
        public int SortNum { get; set; }
    }
}
