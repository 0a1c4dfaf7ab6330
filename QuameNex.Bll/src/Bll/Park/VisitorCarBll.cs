/*
 * Business layer for registered visitor cars. It forwards reads, counts, updates and deletes to
 * the singleton VisitorCarDal. It stamps the registration time on insert, and it relabels paged
 * query tables with display headers after dropping the DAL's "nr" column.
 */
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model.Park;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuameNex.Bll.Park
{
    public class VisitorCarBll
    {
        public static VisitorCarBll Instance { get { return SingletonProvider<VisitorCarBll>.Instance; } }

        public List<VisitorCarModel> GetAll()
        {
            return VisitorCarDal.Instance.GetAll().ToList();
        }

        public VisitorCarModel Get(int id)
        {
            return VisitorCarDal.Instance.Get(id);
        }

        public List<VisitorCarModel> GetWhere(string where)
        {
            // The where text is handed to the DAL as is; callers must quote any values they put in
            // it.
            return VisitorCarDal.Instance.GetWhere(where).ToList();
        }

        public int GetCount(string where)
        {
            return VisitorCarDal.Instance.GetCount(where);
        }

        /// <summary>
        /// 获取自定义查询表
        /// </summary>
        /// <param name="where"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable GetTable(string where, int pageIndex, int pageSize)
        {
            // Every renamed column must be present in the DAL result, or the indexer returns null
            // and this throws.
            DataTable dt = VisitorCarDal.Instance.GetTable(where, pageIndex, pageSize);
            dt.Columns.Remove("nr");
            dt.Columns["CarNo"].ColumnName = "车牌号";
            dt.Columns["park_name"].ColumnName = "停车场";
            dt.Columns["VisitorName"].ColumnName = "访客姓名";
            dt.Columns["VisitorPhone"].ColumnName = "访客手机号";
            dt.Columns["SignTime"].ColumnName = "登记时间";
            dt.Columns["StartTime"].ColumnName = "拜访开始时间";
            dt.Columns["EndTime"].ColumnName = "拜访结束时间";
            dt.Columns["IsSended"].ColumnName = "推送状态";
            return dt;
        }

        public void Add(VisitorCarModel car)
        {
            // SignTime always comes from the local clock in "yyyy-MM-dd HH:mm:ss" form, replacing
            // any caller value.
            car.SignTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            VisitorCarDal.Instance.InsertIdentityBy(car, "Id");
        }
        public void Edit(VisitorCarModel car)
        {
            // The update is keyed on the Id column, using the model's own Id.
            VisitorCarDal.Instance.Update(car, "Id", car.Id.ToString());
        }
        public void Delete(int id)
        {
            VisitorCarDal.Instance.Delete(id);
        }
    }
}
