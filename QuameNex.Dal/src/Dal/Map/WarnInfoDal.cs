/*
 * Repository for WarnInfoModel rows with no extra queries, reached through Instance like the other
 * repositories here.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Model.Access684;
using QuameNex.Model.Map;

namespace QuameNex.Dal.Map
{
    public class WarnInfoDal : QuameNex.Common.Data.BaseRepository<WarnInfoModel>
    {
        public static WarnInfoDal Instance
        {
            get
            {
                return SingletonProvider<WarnInfoDal>.Instance;
            }
        }
    }


}
