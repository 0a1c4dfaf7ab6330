/*
 * Repository for XunDataXModel rows with no queries of its own, reached through the Instance
 * property.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class XunDataXDal : BaseRepository<XunDataXModel>
    {
        public static XunDataXDal Instance
        {
            get
            {
                return SingletonProvider<XunDataXDal>.Instance;
            }
        }
    }
}
