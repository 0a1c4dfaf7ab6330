using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    public class TKZFloorDal : BaseRepository<TKZFloorModel>
    {
        public static TKZFloorDal Instance { get { return SingletonProvider<TKZFloorDal>.Instance; } }
    }
}
