/*
 * Repository for EmapDeviceCaiModel_Modify records, adding nothing to BaseRepository apart from
 * the shared Instance accessor.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Model.Map;
using QuameNex.Model.Access684;
using QuameNex.Common;
using QuameNex.Model.Visitor;
namespace QuameNex.Dal.Map
{
    public class EmapDeviceCaiDal_Modify : BaseRepository<EmapDeviceCaiModel_Modify>
    {
        public static EmapDeviceCaiDal_Modify Instance
        {
            get
            {
                return SingletonProvider<EmapDeviceCaiDal_Modify>.Instance;
            }
        }
    }
}
