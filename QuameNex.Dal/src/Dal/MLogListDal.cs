/*
 * Repository for MLogListModel that adds only its Instance accessor to BaseRepository.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;


namespace QuameNex.Dal
{
    public class MLogListDal : BaseRepository<MLogListModel>
    {
        public static MLogListDal Instance { get { return SingletonProvider<MLogListDal>.Instance; } }
    }
}
