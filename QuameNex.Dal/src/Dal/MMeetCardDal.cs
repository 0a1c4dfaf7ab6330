/*
 * Repository for MMeetCardModel that adds nothing beyond its Instance accessor.
 */
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Dal
{
    public class MMeetCardDal : BaseRepository<MMeetCardModel>
    {
        public static MMeetCardDal Instance { get { return SingletonProvider<MMeetCardDal>.Instance; } }
    }
}
