using QuameNex.Common.Provider;
using System.Data.SqlClient;
using QuameNex.Model;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    public class TKLogListDal : BaseRepository<TKLogListModel>
    {
        public static TKLogListDal Instance { get { return SingletonProvider<TKLogListDal>.Instance; } }
    }
}
