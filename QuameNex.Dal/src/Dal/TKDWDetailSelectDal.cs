/*
 * Loads the detail rows of one dwmID for display, turns dwNo into a weekday character, and returns
 * the rows as a binding collection instead of a DataTable.
 */
using QuameNex.Common.Provider;
using System.Linq;
using System.Data.SqlClient;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Common;

namespace QuameNex.Dal

{
    public class TKDWDetailSelectDal : BaseRepository<TKDWDetailModel_Select>
    {
       public static TKDWDetailSelectDal Instance { get { return SingletonProvider<TKDWDetailSelectDal>.Instance; } }


       #region--方法
        public BindingCollection.BindingCollection<TKDWDetailModel_Select> GetTKDWDetailBydwmID(string dwmID)
        {
            // dwNo values 0 to 6 become the characters for Monday through Sunday, with 日 for 6;
            // any other value yields NULL.
            string sql = "select t.dwdID,t.dwmID,t.dwmName,case t.dwNo when 0 then '一' when 1 then '二' when 2 then '三' when 3 then '四' when 4 then '五' when 5 then '六'when 6 then '日' end dwNo "
                            + ",t.dw01,t.dw02,t.dw03,t.dw04,t.dw05,t.dw06,t.dw07,t.dw08 from TKDWDetail t where t.dwmID=@dwmID";

            TKDWDetailModel_Select bind = new TKDWDetailModel_Select();
            // The rows from base.GetList and a new, empty model instance are passed to
            // DataTableHelper.ToBind, which builds the returned collection.
            return DataTableHelper.ToBind<TKDWDetailModel_Select>(base.GetList(sql, new { dwmID }), bind);
        }
       #endregion

    }
}
