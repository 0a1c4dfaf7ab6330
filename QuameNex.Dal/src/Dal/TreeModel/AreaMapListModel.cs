/*
 * Maps EmapTreeCai rows into a tree whose children are fetched through AreaMapListDal on every
 * read, scoped to the logged-in user unless that user is an admin.
 */
using QuameNex.Common.Data;
using QuameNex.Dal.Access684;
using QuameNex.Model;
using QuameNex.Model.Access684;
using System.Collections.Generic;

namespace QuameNex.Dal.TreeModel
{
    [TableName("EmapTreeCai")]
    public class AreaMapListModel
    {
        public int Mapid { get; set; }
        public int Mapno { get; set; }
        public string Mapname { get; set; }
        public string Mapbackfile { get; set; }
        public int MapparentID { get; set; }
        public string Mapparentname { get; set; }

        [DbField(false)]
        public IEnumerable<AreaMapListModel> children
        {
            get
            {
                // Admins get every child of this map; other users get only the children returned
                // for their UserOperatorID.
                if (LoginUtil._user.IsAdmin)
                        return AreaMapListDal.Instance.GetChildren(Mapid) ;
                return AreaMapListDal.Instance.GetChildren(LoginUtil._user.UserOperatorID, Mapid);
            }
        }

    }
}
