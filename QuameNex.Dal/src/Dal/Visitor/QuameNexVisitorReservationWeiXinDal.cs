/*
 * Repository for QuameNexVisitorReservationWeiXinModel rows, adding nothing beyond BaseRepository
 * and Instance.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal.Visitor
{
    public class QuameNexVisitorReservationWeiXinDal : BaseRepository<QuameNex.Model.Visitor.QuameNexVisitorReservationWeiXinModel>
    {
        public static QuameNexVisitorReservationWeiXinDal Instance
        {
            get
            {
                return SingletonProvider<QuameNexVisitorReservationWeiXinDal>.Instance;
            }
        }
    }
}
