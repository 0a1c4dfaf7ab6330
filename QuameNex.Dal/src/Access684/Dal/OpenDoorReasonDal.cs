/*
 * Repository for OpenDoorReason whose only addition is Instance, which returns SingletonProvider's
 * instance of this class.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model.Access684;

namespace QuameNex.Access684.Dal
{
    public class OpenDoorReasonDal : BaseRepository<OpenDoorReason>
    {
        #region 实例

        public static OpenDoorReasonDal Instance
        {
            get { return SingletonProvider<OpenDoorReasonDal>.Instance; }
        }
        #endregion
    }
}
