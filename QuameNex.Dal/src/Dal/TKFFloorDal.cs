using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using System.Data.SqlTypes;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    public class TKFFloorDal : BaseRepository<TKFFloorModel>
    {
        public static TKFFloorDal Instance { get { return SingletonProvider<TKFFloorDal>.Instance; } }
    }
}
