/*
 * Business layer for blacklisted cars. It passes reads, counts and deletes straight to the
 * singleton BlackListCarDal. It adds the defriend timestamp on insert and relabels paged query
 * tables for display. It also answers whether a plate is blacklisted at a given park.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model.Park;
using System.Data;

namespace QuameNex.Bll.Park
{
    public class BlackListCarBll
    {
        /// <summary>
        /// Every caller shares one instance through SingletonProvider, and this class keeps no
        /// state of its own.
        /// </summary>
        public static BlackListCarBll Instance { get { return SingletonProvider<BlackListCarBll>.Instance; } }

        public List<BlackListCarModel> GetAll()
        {
            return BlackListCarDal.Instance.GetAll().ToList();
        }

        public BlackListCarModel Get(int id)
        {
            return BlackListCarDal.Instance.Get(id);
        }

        public int GetCount(string where)
        {
            return BlackListCarDal.Instance.GetCount(where);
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
            // The DAL page carries an extra "nr" column, which is dropped. The remaining columns
            // are renamed to display headers, so any column missing from the DAL result throws
            // here.
            DataTable dt = BlackListCarDal.Instance.GetTable(where, pageIndex, pageSize);
            dt.Columns.Remove("nr");
            dt.Columns["CarNo"].ColumnName = "车牌号";
            dt.Columns["park_name"].ColumnName = "停车场";
            dt.Columns["OwnerName"].ColumnName = "车主姓名";
            dt.Columns["OwnerPhone"].ColumnName = "车主手机号";
            dt.Columns["StartTime"].ColumnName = "开始时间";
            dt.Columns["EndTime"].ColumnName = "结束时间";
            dt.Columns["DefriendTime"].ColumnName = "拉黑时间";
            dt.Columns["DefriendReason"].ColumnName = "拉黑理由";
            dt.Columns["IsSended"].ColumnName = "推送状态";
            dt.Columns["Operator"].ColumnName = "操作员";
            return dt;
        }

        public void Add(BlackListCarModel car)
        {
            // The insert time is stamped here from the local clock as a "yyyy-MM-dd HH:mm:ss"
            // string, so any DefriendTime set by the caller is overwritten.
            car.DefriendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            BlackListCarDal.Instance.InsertIdentityBy(car, "Id");
        }
        public void Edit(BlackListCarModel car)
        {
            // The update is keyed on the Id column, with the model's Id as the key value.
            BlackListCarDal.Instance.Update(car, "Id", car.Id.ToString());
        }
        public void Delete(int id)
        {
            BlackListCarDal.Instance.Delete(id);
        }

        public string GetNewOwnerNo()
        {
            // The number is derived from the current maximum Id, for example 42 gives "10000043".
            // Nothing is reserved, so two calls before an insert return the same number.
            int mId = BlackListCarDal.Instance.GetMaxId();
            return (10000000 + mId + 1).ToString();
        }

        /// <summary>
        /// 判断是否是黑名单车辆
        /// </summary>
        /// <param name="carNo">车牌号</param>
        /// <param name="parkId">停车场ID</param>
        /// <returns>true:在黑名单中  false:不在黑名单</returns>
        public bool IsBlackListCar(string carNo, string parkId)
        {
            // A single match on exact ParkId and CarNo is enough for true. Any row for that park
            // and plate counts, whatever its StartTime and EndTime.
            return BlackListCarDal.Instance.GetWhere(string.Format(" AND ParkId='{0}' AND CarNo='{1}'", SqlSafe(parkId), SqlSafe(carNo))).Count() > 0;
        }

        private static string SqlSafe(string value)
        {
            // Doubles each single quote so the value stays within the quoted SQL literal it is
            // formatted into, for example O'B becomes O''B. Null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
