/*
 * Business layer for emergency groups. Reads, deletes and name counts go through EmergeGroupDal
 * using SQL condition fragments that begin with AND. Inserts and updates go straight to the shared
 * DataBaseCom._db helper. One instance is exposed through SingletonProvider and keeps no state of
 * its own, so callers may use its methods in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal.Access684;
using QuameNex.Model.Access684;
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Access684.Dal;

namespace QuameNex.Bll.Access684
{
    /// <summary>
    /// 应急分组bll
    /// </summary>
    public class EmergeGroupBll
    {
        /// <summary>
        /// 单列实例
        /// </summary>
        public static EmergeGroupBll Instance
        {
            get { return SingletonProvider<EmergeGroupBll>.Instance; }
        }

        /// <summary>
        /// 查询全部
        /// </summary>
        /// <returns>应急分组的集合</returns>
        public IEnumerable<EmergeGroup> GetAll()
        {
            return EmergeGroupDal.Instance.GetAll();
        }

        /// <summary>
        /// 根据条件查询数据集合
        /// </summary>
        /// <param name="where">查询条件</param>
        /// <returns></returns>
        public IEnumerable<EmergeGroup> GetWhere(string where)
        {
            return EmergeGroupDal.Instance.GetWhere(where);
        }

        /// <summary>
        /// 更新应急分组数据
        /// </summary>
        /// <param name="mod">应急分组</param>
        /// <returns></returns>
        public int Edit(EmergeGroup mod)
        {
            // Rows are matched on the ID column, so mod must carry the ID of an existing group.
            return DataBaseCom._db.Update(mod,"ID");
        }

        /// <summary>
        /// 删除应急分组
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int Delete(int id)
        {
            // id is an int, so the formatted clause is always a plain number; for example, 5 gives
            // " and ID = 5".
            return EmergeGroupDal.Instance.DeleteWhere(string.Format(" and ID = {0}", id));
        }

        /// <summary>
        /// 添加应急分组
        /// </summary>
        /// <param name="mod"></param>
        /// <returns></returns>
        public int Add(EmergeGroup mod)
        {
            return DataBaseCom._db.InsertIdentityBy(mod,"id");
        }

        /// <summary>
        /// 名称是否已存在
        /// </summary>
        /// <returns></returns>
        public bool NameExists(string name,int id=0)
        {
            // Doubling single quotes keeps the name inside the quoted literal, so a'b becomes
            // a''b. A null name stays null and formats as Name=''.
            string safeName = name == null ? name : name.Replace("'", "''");
            var where = string.Format(" AND Name='{0}'", safeName);
            // An id of 0 means a new group, so any match counts. For an edit, the record itself is
            // excluded, so keeping its own name is not a clash.
            if (id != 0)
            {
                where = string.Format(" AND Name='{0}' AND ID!={1}", safeName,id);
            }
            return EmergeGroupDal.Instance.CountWhere(where) > 0;
        }

        /// <summary>
        /// 获取任务列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTaskTable(int id)
        {
            // Despite its summary, this returns only the ID and Name of the one group with this
            // id, passed as the @id parameter.
            return DataBaseCom._db.ExecuteDataTable("SELECT ID,Name FROM EmergeGroup WHERE ID=@id", new { id = id });
        }
    }
}
