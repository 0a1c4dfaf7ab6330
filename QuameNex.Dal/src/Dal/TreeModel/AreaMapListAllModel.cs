/*
 * Maps EmapTreeCai rows into a tree whose children property finds sub-nodes by matching
 * MapparentID to this node's Mapid, without applying any user filter.
 */
using QuameNex.Common.Data;
using QuameNex.Dal.Access684;
using QuameNex.Model;
using QuameNex.Model.Access684;
using System.Collections.Generic;
using System.Linq;

namespace QuameNex.Dal.TreeModel
{
    [TableName("EmapTreeCai")]
    public class AreaMapListAllModel
    {
        public int Mapid { get; set; }
        public int Mapno { get; set; }
        public string Mapname { get; set; }
        public string Mapbackfile { get; set; }
        public int MapparentID { get; set; }
        public string Mapparentname { get; set; }

        [DbField(false)]
        public IEnumerable<AreaMapListAllModel> children
        {
            get
            {
                    // Each read loads the whole EmapTreeCai table and filters it in memory, so
                    // walking the tree repeats that load once per visited node.
                    return DataBaseCom._db.GetAll<AreaMapListAllModel>().Where(d => d.MapparentID == Mapid) ;
            }
        }

    }
}
