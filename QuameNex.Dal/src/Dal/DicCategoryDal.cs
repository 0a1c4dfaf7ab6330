/*
 * Exposes a DicCategory repository through SingletonProvider and inherits all of its data access
 * from BaseRepository<DicCategory>.
 */
namespace QuameNex.Dal
{
    using QuameNex.Common.Data;
    using QuameNex.Common.Provider;
    using QuameNex.Model;

    public class DicCategoryDal:BaseRepository<DicCategory>
    {
         /// <summary>
        /// 获取实例
        /// </summary>
        public static DicCategoryDal Instance
        {
            get { return SingletonProvider<DicCategoryDal>.Instance; }
        }
    }
}
