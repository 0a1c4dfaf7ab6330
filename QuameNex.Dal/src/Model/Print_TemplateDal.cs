/*
 * Repository for Print_Template whose only addition is Instance, which returns SingletonProvider's
 * instance of this class.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;

namespace QuameNex.Model
{
    public class Print_TemplateDal : BaseRepository<Print_Template>
    {

        public static Print_TemplateDal Instance
        {
            get { return SingletonProvider<Print_TemplateDal>.Instance; }
        }
    }
}
