/*
 * Repository for DoorList_WithRecordIDModel that adds nothing to BaseRepository except an instance
 * obtained from SingletonProvider.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class DoorList_WithRecordIDDal : BaseRepository<DoorList_WithRecordIDModel>
    {
        public static DoorList_WithRecordIDDal Instance
        {
            get
            {
                return SingletonProvider<DoorList_WithRecordIDDal>.Instance;
            }
        }
    }
}
