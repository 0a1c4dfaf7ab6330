/*
 * Maps CommonRights rows pairing a group name with a reader ID.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Access683
{
    [TableName("CommonRights")]
    public class CommonRightsModel
    {
        public string GName { get; set; }
        public int ReaderID { get; set; }
    }
}
