/*
 * Exposes one shared repository instance for DoorList_TimeModel rows, and every operation it
 * offers comes from BaseRepository.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model.Access684;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// DoorList_TimeDal DAL类
    /// </summary>
    public class DoorList_TimeDal : BaseRepository<DoorList_TimeModel>
    {
        #region boilerplate

        public static DoorList_TimeDal Instance { get => SingletonProvider<DoorList_TimeDal>.Instance; }

        #endregion
    }
}
