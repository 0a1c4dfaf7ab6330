/*
 * Reads and moves nodes of the EmapTreeCai map tree. GetChildren lists one level of the tree in
 * SortNum order, with 0 as the top-level parent. UpdateEmapTreeCai re-parents a node by rewriting
 * its MapParentID.
 */
using QuameNex.Common.Provider;
using QuameNex.Dal.Access684;
using QuameNex.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuameNex.Dal.Map
{
    public class EmapTreeCaiDal : QuameNex.Common.Data.BaseRepository<EmapTreeCaiModel>
    {

        public static EmapTreeCaiDal Instance
        {
            get
            {
                return SingletonProvider<EmapTreeCaiDal>.Instance;
            }
        }


        /// <summary>
        ///  获取指定父节点下的子节点，默认获取顶级节点
        /// </summary>
        public IEnumerable<EmapTreeCaiModel> GetChildren(int parentid = 0)
        {
             // parentid is an int, so the filter holds only digits; rows are sorted by SortNum in
             // memory after GetWhere returns.
             return GetWhere(string.Format(" AND MapparentID={0}", parentid)).OrderBy(a => a.SortNum);  
        }

        /// <summary>
        /// 修改位置树
        /// </summary>
        public int UpdateEmapTreeCai(string MapPID, string MapID)
        {
            // Both IDs are quoted as text with single quotes doubled, so O'1 becomes 'O''1'; a
            // null ID is written as an empty string.
            var sql = string.Format("update EmapTreeCai set MapParentID='{0}' where MapID='{1}'", (MapPID ?? "").Replace("'", "''"), (MapID ?? "").Replace("'", "''"));
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }
    }
}
