/*
 * Loads the buttons linked to one navigation entry through Sys_NavButtons, in that link's Sortnum
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Model;
using QuameNex.Common.Data;

namespace QuameNex.Dal
{
    public class ButtonDal : BaseRepository<Sys_Button>
    {
        public static ButtonDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<ButtonDal>.Instance; }
        }
        /// <summary>
        /// 按照指定条件获取子集
        /// </summary>
        /// <param name="navid"></param>
        /// <returns></returns>
        public IEnumerable<Sys_Button> GetButtonsBy(int navid)
        {
            // navid is bound as a parameter, and the link's sortnum is also returned as column sn
            // next to each button's own columns.
            return base.GetList("select b.*,n.sortnum sn from Sys_NavButtons n join sys_buttons b on n.buttonid=b.keyid where n.navid=@navid order by n.Sortnum", new { navid = navid });
        }
    }
}
