/*
 * Reads map tree nodes by their MapparentID through one shared instance and serializes the nodes
 * under parent 0 to JSON.
 */
using System.Collections.Generic;
using QuameNex.Dal.TreeModel;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Common;
namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// AreaMapListAllModel DAL类
    /// </summary>
    public class AreaMapListAllDal : BaseRepository<AreaMapListAllModel>
    {
        #region boilerplate

        public static AreaMapListAllDal Instance { get => SingletonProvider<AreaMapListAllDal>.Instance; }

        #endregion

        /// <summary>
        /// 获取子节点数据
        /// </summary>
        /// <returns>列表集合，不返回NULL</returns>
        public IEnumerable<AreaMapListAllModel> GetChildren(int parentid = 0)
        {
            // The parent ID is formatted into the filter text; because it is an int, only a number
            // can appear there.
            return GetWhere(string.Format(" AND MapparentID={0}", parentid));
        }


        public string GetMapTreegridData()
        {
            return JSONhelper.ToJson(AreaMapListAllDal.Instance.GetChildren(0));
        }
    }
}
