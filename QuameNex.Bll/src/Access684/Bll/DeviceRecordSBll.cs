/*
 * Business layer for device event records, used for door access, attendance and temperature data,
 * with each call going to the DeviceRecordSDal singleton. Most methods forward their arguments as
 * they are. CountTemperature, GetLast, GetMultiCardRecords, UpdateEventName and UpdateIOType build
 * their own SQL condition fragments, each starting with " AND ", and put string values inside
 * quoted literals through EscapeSql. CountTemperature also groups and picks results in memory. The
 * class has no fields, so every caller of Instance shares one stateless object.
 */
using System;
using System.Data;
using System.Collections.Generic;

using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model.Access684;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;

using System.Linq;
using System.Transactions;
using QuameNex.Model.Face;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 历史记录表，设备历史记录
    /// </summary>
    public class DeviceRecordSBll
    {
        public static DeviceRecordSBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<DeviceRecordSBll>.Instance; }
        }

        public IEnumerable<DeviceRecordSModel> GetAll()
        {
            return DeviceRecordSDal.Instance.GetAll();

        }
        public DeviceRecordSModel GetByWhere(string SN,string RecordIndex)
        {
            return DeviceRecordSDal.Instance.GetByWhere(SN, RecordIndex);
        }

        /// <summary>
        /// The condition text goes to the DAL as given; nothing here escapes it, unlike the
        /// fragments this class builds itself.
        /// </summary>
        public IEnumerable<DeviceRecordSModel> GetWhere(string where)
        {
            return DeviceRecordSDal.Instance.GetWhere(where);
        }

        /// <summary>
        /// 根据条件查询分页考勤记录
        /// </summary>
        /// <param name="where"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="orderField"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public IEnumerable<AttendanceRecord> GetPage_Attendance(string where, int pageIndex, int pageSize, string orderField, string orderType)
        {
            return DeviceRecordSDal.Instance.GetPage_Attendance(where, pageIndex, pageSize, orderField, orderType);
        }
        /// <summary>
        /// 根据条件查询考勤记录总数
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public int GetCount_Attendance(string where)
        {
            return DeviceRecordSDal.Instance.GetCount_Attendance(where);
        }
        /// <summary>
        /// 根据条件查询考勤记录
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public IEnumerable<AttendanceRecord> GetAttendance(string where)
        {
            return DeviceRecordSDal.Instance.GetAttendance(where);
        }
        /// <summary>
        /// 获取区号记录
        /// </summary>
        /// <param name="where"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="orderField"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public IEnumerable<AttendanceRecord> GetAttence_QHJH(string where, int pageIndex, int pageSize, string orderField, string orderType)
        {
            return DeviceRecordSDal.Instance.GetAttence_QHJH(where, pageIndex, pageSize, orderField, orderType);
        }
        /// <summary>
        /// 获取区号总数
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public int GetAttenceCount_QHJH(string where)
        {
            return DeviceRecordSDal.Instance.GetAttenceCount_QHJH(where);
        }

        /// <summary>
        /// 获取指定条件下（时间段范围，部门，上下班时间）的所有员工信息
        /// </summary>
        /// <param name="AreaId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="onWorkTime"></param>
        /// <param name="offWorkTime"></param>
        /// <param name="dptName"></param>
        /// <returns></returns>
        public DataTable GetAtWorkPeople(int AreaId, string startDate, string endDate, string onWorkTime, string offWorkTime, string dptName)
        {
            return DeviceRecordSDal.Instance.GetAtWorkPeople(AreaId, startDate, endDate, onWorkTime, offWorkTime, dptName);
        }
        /// <summary>
        /// 获取指定条件下（时间段范围，对应人员，部门）所有考勤记录
        /// </summary>
        /// <param name="AreaId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="empName"></param>
        /// <param name="empNo"></param>
        /// <param name="dptName"></param>
        /// <returns></returns>
        public List<DeviceRecordSModel> GetAtWorkTime(int AreaId, string startDate, string endDate, string empName, string empNo, string dptName)
        {
            return DeviceRecordSDal.Instance.GetAtWorkTime(AreaId, startDate, endDate, empName, empNo, dptName);
        }
        /// <summary>
        /// 统计人员的体温（最新的有效的一次）
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public Dictionary<int, bool> CountTemperature(string startTime, string endTime)
        {
            // Maps each Empid to the TemperatureState of that employee's newest record that has a
            // non-empty Temperature, within RecordTime from startTime up to but not including
            // endTime.
            var rdict = new Dictionary<int, bool>();
            // 注意不包含endTime
            var where = string.Format(" AND RecordTime>='{0}' AND RecordTime<'{1}' AND Temperature IS NOT NULL AND Temperature!=''", EscapeSql(startTime), EscapeSql(endTime));
            // 正确：AND RecordTime>='2020-01-19 00:00:00.000' AND RecordTime<'2020-01-21 00:00:00.000'
            // 错误：AND RecordTime>='2020-01-19 00:00:00.000' AND RecordTime<='2020-01-20 23:59:59.999'
            var group = DeviceRecordSDal.Instance.GetWhere(where).OrderByDescending(x => x.RecordTime).GroupBy(x => x.Empid);
            foreach (var g in group)
            {
                rdict.Add(g.Key, g.First().TemperatureState);
            }
            return rdict;
        }

        public int Add(DeviceRecordSModel model)
        {
            // Unlike the plain Insert calls elsewhere, this passes the column name "recordid" to
            // InsertIdentityBy and returns whatever int that call gives back.
            return DeviceRecordSDal.Instance.InsertIdentityBy(model, "recordid");
        }

        public int Update(DeviceRecordSModel model)
        {
            return DeviceRecordSDal.Instance.Update(model);
        }

        public void UpdateEventName(int recordId,string eventName)
        {
            // Only eventName needs escaping because recordId is an int formatted straight into the
            // condition, which starts with " AND " like the other fragments built here.
            DeviceRecordSDal.Instance.UpdateFields("DeviceRecordS", string.Format("Eventname='{0}'", EscapeSql(eventName)), string.Format(" AND Recordid={0}",recordId));
        }
        /// <summary>
        /// 更新进出方向
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="ioType">0外 1内</param>
        public void UpdateIOType(int recordId, int ioType)
        {
            // Both values are ints, so they are formatted directly with no quoting or escaping.
            DeviceRecordSDal.Instance.UpdateFields("DeviceRecordS", string.Format("IoType={0}",ioType), string.Format(" AND Recordid={0}", recordId));
        }

        public int Delete(int keyid)
        {
            return DeviceRecordSDal.Instance.Delete(keyid);
        }
        /// <summary>
        /// 获取门禁用户的最新一个一条同门禁同门同事件同记录类型的事件记录
        /// </summary>
        /// <param name="DevSN"></param>
        /// <param name="doorID"></param>
        /// <param name="eventType"></param>
        /// <param name="recordType"></param>
        /// <returns></returns>
        public DeviceRecordSModel GetLast(string DevSN, string doorID, int eventType, int recordType)
        {
            // String inputs are escaped and quoted, while eventType and recordType go in as bare
            // numbers.
            var where = string.Format(" AND [DeviceSerialNumber]='{0}' AND [DoorNo]='{1}' AND EventType={2} AND RecordType={3}", EscapeSql(DevSN), EscapeSql(doorID), eventType, recordType);
            // GetTop ordered by RecordTime DESC with a count of 1 returns the newest match;
            // FirstOrDefault turns an empty result into null.
            return DeviceRecordSDal.Instance.GetTop("RecordTime",where, "DESC", 1).ToList().FirstOrDefault();
        }

        public DeviceRecordSModel GetLast()
        {
            // With an empty condition, this is the newest record in the whole table, or null when
            // there are none.
            return DeviceRecordSDal.Instance.GetTop("RecordTime", string.Empty, "DESC", 1).ToList().FirstOrDefault();
        }

        public int UpdatePic(string RecordID, string PName1 = "", string PName2 = "")
        {
            return DeviceRecordSDal.Instance.UpdatePic(RecordID, PName1, PName2);
        }

        /// <summary>
        /// 更新卡号
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public int UpdateCardId(int recordID, string cardId)
        {
            return DeviceRecordSDal.Instance.UpdateCardId(recordID, cardId);
        }

        /// <summary>
        /// 更新体温
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="temperature"></param>
        /// <param name="isException"></param>
        /// <returns></returns>
        public int UpdateTemperature(string recordID, string temperature, bool isException)
        {
            // The DAL takes the exception flag as an int, so true is sent as 1 and false as 0.
            return DeviceRecordSDal.Instance.UpdateTemperature(recordID, temperature, isException ? 1 : 0);
        }

        /// <summary>
        /// 保存识别记录
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        public int SaveAuthenticateLog(int recordID, AuthenticateLog mod)
        {
            return DeviceRecordSDal.Instance.SaveAuthenticateLog(recordID, mod);
        }

        /// <summary>
        /// 更新识别记录
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="authenticateLogId"></param>
        /// <returns></returns>
        public int UpdateAuthenticateLog(int recordID, int authenticateLogId)
        {
            return DeviceRecordSDal.Instance.UpdateAuthenticateLog(recordID, authenticateLogId);
        }

        /// <summary>
        /// 获取留宿人员
        /// </summary>
        /// <param name="inDoorIds">入门编码组</param>
        /// <param name="outDoorIds">出门编码组</param>
        /// <returns></returns>
        public DataTable GetStayEmployee(string inDoorIds, string outDoorIds)
        {
            return DeviceRecordSDal.Instance.GetStayEmployee(inDoorIds, outDoorIds);
        }

        /// <summary>
        /// 验证卡是否已重复申请 true未确认或不存在 false重复申请
        /// </summary>
        /// <param name="card"></param>
        /// <param name="devId"></param>
        /// <param name="doorNo"></param>
        /// <returns></returns>
        public bool IsRequestConfirm(string card, string devId, string doorNo)
        {
            return DeviceRecordSDal.Instance.IsRequestConfirm(card, devId, doorNo);
        }

        /// <summary>
        /// 获取多卡开门指定类型的记录
        /// </summary>
        /// <param name="cardNum"></param>
        /// <param name="devSN"></param>
        /// <param name="readerID"></param>
        /// <param name="recordTime"></param>
        /// <returns></returns>
        public List<DeviceRecordSModel> GetMultiCardRecords(int cardNum, string devSN, string readerID, string recordTime)
        {
            // Only EventType 19 records strictly earlier than recordTime are considered.
            var where = string.Format("AND EventType=19 AND RecordTime<'{0}'", EscapeSql(recordTime));
            // The device and door filters are added only when their values are non-empty, so a
            // null or empty devSN or readerID widens the search to all devices or doors.
            if (!string.IsNullOrEmpty(devSN))
                where += string.Format(" AND [DeviceSerialNumber]='{0}'", EscapeSql(devSN));
            if (!string.IsNullOrEmpty(readerID))
                where += string.Format(" AND [DoorNo]='{0}'", EscapeSql(readerID));
            // Asks for cardNum - 1 of the newest matching rows; for example, cardNum 3 requests 2
            // rows.
            return DeviceRecordSDal.Instance.GetTop("RecordTime", where, "DESC", cardNum - 1).ToList();
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes so a value stays inside its quoted SQL literal, turning O'Neil
            // into O''Neil. Null stays null, and string.Format renders it as empty text, which
            // leaves the literal ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
