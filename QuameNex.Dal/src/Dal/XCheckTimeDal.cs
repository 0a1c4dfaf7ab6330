/*
 * Repository for XCheckTimeModel rows with no queries beyond BaseRepository, reached through
 * Instance.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class XCheckTimeDal : BaseRepository<XCheckTimeModel>
    {
        public static XCheckTimeDal Instance
        {
            get
            {
                return SingletonProvider<XCheckTimeDal>.Instance;
            }
        }

    }
}
