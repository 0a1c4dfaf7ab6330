/*
 * Repository for DBrushRecordXDModel rows that adds no queries of its own beyond what
 * BaseRepository provides, reached through Instance.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class DBrushRecordXDDal : BaseRepository<DBrushRecordXDModel>
    {
        public static DBrushRecordXDDal Instance
        {
            get
            {
                return SingletonProvider<DBrushRecordXDDal>.Instance;
            }
        }
    }
}
