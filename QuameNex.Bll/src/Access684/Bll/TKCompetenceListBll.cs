/*
 * Exposes only a shared instance of TKCompetenceListBll through SingletonProvider and defines no
 * operations of its own.
 */
using QuameNex.Common.Data;
using QuameNex.Dal;
using QuameNex.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using System.Transactions;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 设备授权组信息业务类
    /// </summary>
    public class TKCompetenceListBll
    {
        public static TKCompetenceListBll Instance
        {
            get { return SingletonProvider<TKCompetenceListBll>.Instance; }
        }

      
    }
}
