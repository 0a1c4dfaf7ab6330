/*
 * Holds the business rules for employee cars and is reached through the singleton Instance. Most
 * methods build a SQL filter fragment starting with " AND " and pass it to EmpCarDal, quoting text
 * values with SqlEscape. DeleteByEmpIds links this data to the park interface: each car is first
 * withdrawn on its park's remote system through InterfaceHelper and removed locally only when that
 * call succeeds. The delay-log count and page share one filter builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Dal;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Model.Park;
using QuameNex.Model;
using System.Data;
using System.Web;

namespace QuameNex.Bll.Park
{
    public class EmpCarBll
    {
        public static EmpCarBll Instance { get { return SingletonProvider<EmpCarBll>.Instance; } }

        public List<EmployeeCarModel> GetByParkId(string parkId)
        {
            return EmpCarDal.Instance.GetWhere(string.Format(" AND ParkId='{0}'", SqlEscape(parkId))).ToList();
        }

        public IEnumerable<EmployeeCarModel> GetAll()
        {
            return EmpCarDal.Instance.GetAll();
        }

        public EmployeeCarModel Get(int id)
        {
            // Id is an int, so it is formatted without quotes; FirstOrDefault gives null when no
            // row matches.
            return EmpCarDal.Instance.GetWhere(string.Format(" AND Id={0}", id)).FirstOrDefault();
        }

        public DataTable GetCarTypesTable()
        {
            return EmpCarDal.Instance.GetCarTypesTable();
        }

        public List<CarTypeModel> GetCarTypes()
        {
            return EmpCarDal.Instance.GetCarTypes();
        }

        public int GetCount(string channelId)
        {
            return EmpCarDal.Instance.GetCount(channelId);
        }

        public DataTable GetTable(string where, int pageIndex, int pageSize)
        {
            DataTable table = EmpCarDal.Instance.GetTable(where, pageIndex, pageSize);
            // The nr column from the DAL is dropped so it does not appear in the display table,
            // and the remaining columns get Chinese captions.
            table.Columns.Remove("nr");
            table.Columns["CarNo"].ColumnName = "车牌号";
            table.Columns["park_name"].ColumnName = "停车场";
            table.Columns["EmpName"].ColumnName = "车主姓名";
            table.Columns["DptName"].ColumnName = "所属部门";
            table.Columns["TypeName"].ColumnName = "车辆类型";
            table.Columns["Period"].ColumnName = "截止有效期";
            table.Columns["Operator"].ColumnName = "操作人";
            table.Columns["OperateTime"].ColumnName = "最近操作时间";
            return table;
        }

        public EmployeeCarModel Get(string parkId, string carNo)
        {
            return EmpCarDal.Instance.GetWhere(string.Format(" AND ParkId='{0}' AND CarNo='{1}'", SqlEscape(parkId), SqlEscape(carNo))).FirstOrDefault();
        }

        public void Add(EmployeeCarModel car)
        {
            EmpCarDal.Instance.InsertIdentityBy(car, "Id");
        }

        public void Edit(EmployeeCarModel car)
        {
            // Stamps the edit time as local "yyyy-MM-dd HH:mm:ss" text before the update,
            // overwriting any value the caller set.
            car.OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            EmpCarDal.Instance.Update(car, "Id", car.Id.ToString());
        }

        public void Delete(int id)
        {
            EmpCarDal.Instance.Delete(id);
        }

        public string GetNewOwnerNo()
        {
            int maxId = EmpCarDal.Instance.GetMaxId();
            // A new owner number is the largest stored Id plus one, offset by 20000000; for
            // example, a max Id of 57 gives "20000058".
            return (20000000 + maxId + 1).ToString();
        }

        public bool IsEmpCar(string carNo)
        {
            return EmpCarDal.Instance.IsEmpCar(carNo);
        }

        public void DeleteByEmpIds(string empIds)
        {
            // Parks and channels are loaded once before the loop and reused for every car.
            var park = ParkingBll.Instance.GetAllValid();
            var channels = ChannelBll.Instance.GetAllValid();
            foreach (var empCar in EmpCarDal.Instance.GetWhere(string.Format(" AND EmpId IN({0})", ToSqlInList(empIds))))
            {
                var temp = park.FirstOrDefault(x => x.parkid == empCar.ParkId);
                // A car whose park is not among the valid parks is logged and skipped, so its row
                // stays in the database.
                if (temp == null)
                {
                    LogHelper.logger.Info(string.Format("DeleteByEmpIds -> [{0}]删除失败：未找到有效停车场\r\n", empCar.CarNo));
                    continue;
                }
                var cs = channels.Where(x => x.parkId == empCar.ParkId);
                // The park's channel numbers are joined with commas, so channels 1, 2 and 5 give
                // "1,2,5"; this string becomes the authorised channel list.
                var authChannel = string.Join(",", cs.Select(x => x.channelno));
                var carModel = new CarModel(empCar, 3, string.Empty, authChannel);
                // Domain is shared state on the InterfaceHelper singleton, so it must point at
                // this park's IP before PostCarInfo builds its URL.
                InterfaceHelper.Instance.Domain = temp.IP;
                var error = InterfaceHelper.Instance.PostCarInfo(carModel, temp.ukey);
                // PostCarInfo returns an empty string on success; any other text is an error, and
                // the local row is then kept and the failure logged.
                if (!string.IsNullOrEmpty(error))
                {
                    LogHelper.logger.Info(string.Format("DeleteByEmpIds -> [{0}]删除失败：{1}\r\n", empCar.CarNo, error));
                    continue;
                }
                Delete(empCar.Id);
            }
        }

        public void AddDelayLog(EmpCarDelayLog log)
        {
            DataBaseCom._db.InsertIdentityBy(log, "ID");
        }

        private string GetDelayLogWhereStr(string parkName, string carNo, string owner, string operatorName, string operateDate)
        {
            // The end bound is the day after operateDate, formatted "yyyy-MM-dd", so the
            // OperateTime window runs from operateDate to the start of the next day. carNo, owner
            // and operatorName must not be null because each is trimmed. A blank value adds no
            // condition; any other value adds a substring LIKE match.
            DateTime dtOperateDate = ConvertHelper.ToDateTime(operateDate);
            dtOperateDate = dtOperateDate.AddDays(1);
            string operateDateEnd = dtOperateDate.ToString("yyyy-MM-dd");
            string where = string.Format(" AND park_name='{0}' AND OperateTime>='{1}' AND OperateTime<='{2}'", SqlEscape(parkName), SqlEscape(operateDate), operateDateEnd);
            if (!string.IsNullOrEmpty(carNo.Trim()))
            {
                where += string.Format(" AND CarNo LIKE '%{0}%'", SqlEscape(carNo));
            }
            if (!string.IsNullOrEmpty(owner.Trim()))
            {
                where += string.Format(" AND EmpName LIKE '%{0}%'", SqlEscape(owner));
            }
            if (!string.IsNullOrEmpty(operatorName.Trim()))
            {
                where += string.Format(" AND Operator LIKE '%{0}%'", SqlEscape(operatorName));
            }
            return where;
        }

        public int GetDelayLogCount(string parkName, string carNo, string owner, string operatorName, string operateDate)
        {
            // The count and the page both build their filter with GetDelayLogWhereStr, so a
            // pager's total matches the rows it shows.
            string where = GetDelayLogWhereStr(parkName, carNo, owner, operatorName, operateDate);
            return EmpCarDal.Instance.GetDelayLogCount(where);
        }

        public DataTable GetDelayLogTable(string parkName, string carNo, string owner, string operatorName, string operateDate, int pageIndex, int pageSize)
        {
            string where = GetDelayLogWhereStr(parkName, carNo, owner, operatorName, operateDate);
            DataTable table = EmpCarDal.Instance.GetDelayLogTable(where, pageIndex, pageSize);
            table.Columns.Remove("nr");
            table.Columns["EmpName"].ColumnName = "车主姓名";
            table.Columns["park_name"].ColumnName = "车场名称";
            table.Columns["CarNo"].ColumnName = "车牌号";
            table.Columns["TypeName"].ColumnName = "车辆类型";
            table.Columns["StartTime"].ColumnName = "有效期开始时间";
            table.Columns["OldEndTime"].ColumnName = "有效期结束时间";
            table.Columns["NewEndTime"].ColumnName = "新有效期结束时间";
            table.Columns["Operator"].ColumnName = "操作员";
            table.Columns["OperateTime"].ColumnName = "操作时间";
            return table;
        }

        private static string SqlEscape(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private static string ToSqlInList(string values)
        {
            // Turns a comma-separated id list into quoted SQL IN items. Entries are trimmed, empty
            // ones dropped, surrounding single quotes stripped, and the rest escaped and requoted,
            // so "5, 'a',,7" becomes "'5','a','7'". A null input gives an empty string.
            return string.Join(",", (values ?? string.Empty).Split(',')
                .Select(v => v.Trim())
                .Where(v => v.Length > 0)
                .Select(v => "'" + SqlEscape(v.Trim('\'')) + "'")
                .ToArray());
        }
    }
}
