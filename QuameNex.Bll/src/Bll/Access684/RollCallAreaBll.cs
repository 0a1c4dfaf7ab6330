using System.Collections.Generic;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Access684.Model;
using QuameNex.Dal.Access684;
using QuameNex.Access684.Dal;

namespace QuameNex.Bll.Access684
{
    /// <summary>
    /// 应急集合区bll
    /// </summary>
    public class RollCallAreaBll
    {
        /// <summary>
        /// 单列实例
        /// </summary>
        public static RollCallAreaBll Instance
        {
            get { return SingletonProvider<RollCallAreaBll>.Instance; }
        }

        /// <summary>
        /// 查询多条记录
        /// </summary>
        /// <returns></returns>
        public IEnumerable<RollCallArea> GetAll()
        {
            return RollCallAreaDal.Instance.GetAll();
        }

        /// <summary>
        /// 条件查询多条记录
        /// </summary>
        /// <param name="where">条件</param>
        /// <returns></returns>
        public IEnumerable<RollCallArea> GetWhere(string where)
        {
            return RollCallAreaDal.Instance.GetWhere(where);
        }

        /// <summary>
        /// 更新记录
        /// </summary>
        /// <param name="mod">记录</param>
        /// <returns></returns>
        public int Edit(RollCallArea mod)
        {
            return DataBaseCom._db.Update(mod,"ID");
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns></returns>
        public int Delete(int id)
        {
            return RollCallAreaDal.Instance.DeleteWhere(string.Format(" and ID = {0}", id));
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="mod">记录</param>
        /// <returns></returns>
        public int Add(RollCallArea mod)
        {
            return DataBaseCom._db.InsertIdentityBy(mod,"id");
        }

        /// <summary>
        /// 名称查重
        /// </summary>
        /// <param name="name">名称:集合区名</param>
        /// <param name="id">记录Id(当为修改数据时才需要传递)</param>
        /// <returns></returns>
        public bool NameExists(string name,int id)
        {
            // Quotes are doubled before the name is placed in the quoted literal. A null name
            // becomes an empty string.
            string safeName = name == null ? name : name.Replace("'", "''");
            return RollCallAreaDal.Instance.CountWhere(string.Format(" AND Name='{0}' AND ID!={1}",safeName,id)) > 0;
        }
    }
}
