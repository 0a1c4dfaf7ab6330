/*
 * Singleton that returns every Device row from the shared DataBaseCom._db accessor as a new list,
 * with no filter applied.
 */
using QuameNex.Model.Access683;
using System.Collections.Generic;
using System.Linq;
namespace QuameNex.Bll.Access683
{
    public class DeviceBll
    {
        public DeviceBll()
        { }

        public static DeviceBll Instance {
            get
            {
                return QuameNex.Common.Provider.SingletonProvider<DeviceBll>.Instance;
            }
        }
        public List<Device> GetAll()
        {
            var result = DataBaseCom._db.GetAll<Device>();
            return result.ToList();
        }
    }
}
