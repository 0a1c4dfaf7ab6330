/*
 * Wraps the door-list data access for the access-control layer: simple lookups pass straight to
 * DoorListDal or run raw SQL on the shared DataBaseCom._db, while the two Update overloads hold
 * the business rules. The single-door Update checks name and code uniqueness, camera IP reuse and
 * the no-card time slots (through CheckData, ValidDateTime and ValidJoinDateTime). It then writes
 * the door and its group names in one transaction and reports the outcome as a JsonMessage string.
 * The batch Update writes chosen fields to many doors and merges one shared set of time intervals
 * into TimeInterval for each of them over a single SQL connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Dal.Access684;
using QuameNex.Model.Access684;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 门信息
    /// </summary>
    public class DoorListBll
    {
        /// <summary>
        /// 获取访问器实例
        /// </summary>
        public static DoorListBll Instance
        {
            // Returns the one shared instance held by Provider.SingletonProvider rather than
            // creating a new object on each access.
            get { return Provider.SingletonProvider<DoorListBll>.Instance; }
        }

        /// <summary>
        /// 获取门列表
        /// </summary>
        /// <returns></returns>
        public List<DoorListModel> GetAll()
        {
            // ToList runs the query once and hands back a concrete list the caller can enumerate
            // repeatedly.
            return DoorListDal.Instance.GetAll().ToList();
        }

        /// <summary>
        /// 按条件构造查询语句查询门列表
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public IEnumerable<DoorListModel> GetWhere(string where)
        {
            // The where text is handed on unchanged; IsFaceIpUsed below shows the form it is fed,
            // a fragment beginning with " AND ...".
            return DoorListDal.Instance.GetWhere(where);
        }

        /// <summary>
        /// 新建门信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Add(DoorListModel model)
        {
            return DoorListDal.Instance.Insert(model);
        }

        /// <summary>
        /// 删除控制器信息
        /// </summary>
        /// <param name="keyid"></param>
        /// <returns></returns>
        public int Delete(int keyid)
        {
            return DoorListDal.Instance.Delete(keyid);
        }

        /// <summary>
        /// 获取门列表的JSON
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public string GetDoorListBy(int DeviceID)
        {
            // Serializes whatever the data layer returns for the device into a JSON string with
            // JSONhelper, for callers that pass it on as text.
            return JSONhelper.ToJson(DoorListDal.Instance.GetDoorListBy(DeviceID));
        }

        /// <summary>
        /// 获取门列表byDeviceID
        /// </summary>
        /// <param name="deviceID">设备唯一编号，没有返回空集合</param>
        /// <returns></returns>
        public List<DoorListModel> GetByDeviceID(int deviceID)
        {
            return DoorListDal.Instance.GetDoorByDevIDList(deviceID).ToList();
        }

        /// <summary>
        /// 获取门对象
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="doorNo"></param>
        /// <returns></returns>
        public List<DoorListModel> GetDoorListBy(int DeviceID, int doorNo)
        {
            return DoorListDal.Instance.GetDeviceAndDoors(DeviceID, doorNo.ToString()).ToList();
        }

        /// <summary>
        /// 根据设备序列号和门编号查询门对象
        /// </summary>
        /// <param name="deviceSn">设备序列号</param>
        /// <param name="doorNo">门名称</param>
        /// <returns></returns>
        public DataTable GetByDevSnAndDoorNo(string deviceSn, int doorNo)
        {
            return DoorListDal.Instance.GetByDevSnAndDoorNo(deviceSn, doorNo);
        }


        /// <summary>
        ///  判断机器IP是否存在
        /// </summary>
        /// <returns></returns>
        public bool IsFaceIpUsed(string faceIP, int doorId)
        {
            // Doubles single quotes so the IP stays inside its SQL string literal, and excludes
            // the door's own DoorID so a door keeping its current IP is not reported as a clash; a
            // null IP is compared as empty text.
            return DoorListDal.Instance.GetWhere(string.Format(" AND FaceIP='{0}' AND DoorID!={1}", (faceIP ?? string.Empty).Replace("'", "''"), doorId)).Count() > 0;
        }

        public DoorListModel GetByDevSnAndDoorNo(string deviceSn, string doorNo)
        {
            // Joins doors to their devices to find the door whose device has this serial number
            // and whose DoorNo equals doorNo after GetInt; the serial has its quotes doubled for
            // the literal.
            string where = string.Format("SELECT DO.* FROM DoorList DO \r\nINNER JOIN DeviceList DE ON DO.DeviceID = DE.DeviceID\r\nWHERE DE.DeviceSerialNumber='{0}' AND DO.DoorNo={1}", (deviceSn ?? string.Empty).Replace("'", "''"), doorNo.GetInt());
            // FirstOrDefault yields null when no door matches, so callers must check for it.
            return DataBaseCom._db.ExecuteReader<DoorListModel>(where, null).FirstOrDefault();
        }

        /// <summary>
        /// 判断门名已存在
        /// </summary>
        /// <param name="DoorName"></param>
        /// <param name="DoorID"></param>
        /// <returns></returns>
        public bool HasDReaderListBy(string DoorName, int DoorID = 0)
        {
            // Loads every door and compares names in memory; the door's own DoorID is skipped and
            // the default 0 suits a new door, e.g. door 5 re-saving a name only door 5 has returns
            // false.
            return DoorListDal.Instance.GetAll().ToList().Any(n => n.DoorName == DoorName && n.DoorID != DoorID);
        }
        /// <summary>
        ///  判断门编码已存在
        /// </summary>
        /// <param name="DoorCode"></param>
        /// <param name="DoorID"></param>
        /// <returns></returns>
        public bool HasDoorCodeListBy(string DoorCode, int DoorID = 0)
        {
            // A blank code is never treated as a duplicate, so any number of doors may leave
            // DoorCode empty.
            if (string.IsNullOrEmpty(DoorCode))
            {
                return false;
            }
            return DoorListDal.Instance.GetAll().ToList().Any(n => n.DoorCode == DoorCode && n.DoorID != DoorID);
        }

        /// <summary>
        /// 修改信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string Update(DoorListModel model)
        {
            // Stays 0 on every path that returns before the database update, so those replies
            // carry Success false and Data "0".
            int intReturn = 0;
            string resultCode = "UpdateFailed";

            // Checks run in a fixed order and the first failure picks the reply: name clash, then
            // code clash, then camera IP, then time slots; only when all pass is anything written.
            if (HasDReaderListBy(model.DoorName, model.DoorID))//判断门名已存在
            {
                resultCode = "HasDReaderListBy";
            }
            else if (HasDoorCodeListBy(model.DoorCode, model.DoorID)) //判断门编码已存在
            {
                resultCode = "HasDoorCodeListBy";
            }
            else
            {
                var isIpd = false;
                string strIP = string.Empty;
                if (!string.IsNullOrEmpty(model.VideoIP1) || !string.IsNullOrEmpty(model.VideoIP2))//增加摄像机IP
                {
                    // The stored row is read so a camera IP is checked only when it differs from
                    // what the door already has; re-saving an unchanged IP never clashes with
                    // itself.
                    DoorListModel gmodel = DoorListDal.Instance.Get(model.DoorID.ToString(), "doorid");//先获取原数据，不等再判断
                    if (gmodel != null && gmodel.VideoIP1 != model.VideoIP1 && !string.IsNullOrWhiteSpace(model.VideoIP1))//IP不等
                    {
                        // strIP records the IP and channel joined by "&" for the pair last
                        // checked; it is what the ipexists reply returns in Data.
                        strIP = model.VideoIP1 + "&" + model.VideoIPChannel1;
                        isIpd = DoorListDal.Instance.IsExistsIP(model.VideoIP1, model.VideoIPChannel1);
                    }
                    // The second camera is checked only if the first did not clash, so at most one
                    // conflicting pair is reported.
                    if (isIpd == false && gmodel != null && gmodel.VideoIP2 != model.VideoIP2 && !string.IsNullOrWhiteSpace(model.VideoIP2))//IP不等
                    {
                        strIP = model.VideoIP2 + "&" + model.VideoIPChannel2;
                        isIpd = DoorListDal.Instance.IsExistsIP(model.VideoIP2, model.VideoIPChannel2);
                    }
                }
                if (model.EnablenoRemote)//启用无卡非常时间段
                {
                    string errcode = "";
                    // A failed check returns at once with CheckData's error code as the message
                    // and nothing saved.
                    if (!CheckData(model.NoRemoteTime1, model.NoRemoteTime2, model.NoRemoteTime3, model.NoRemoteTime4, ref errcode))//验证时间段
                    {
                        return new JsonMessage { Data = intReturn.ToString(), Message = errcode, Success = false }.ToString();
                    }
                }
                if (!isIpd)
                {
                    // Both writes share one ambient transaction: if the door update touches no
                    // row, Complete is not called and disposing the scope rolls back the group
                    // name change as well.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        //修改门名时修改所有分组对应门的新建
                        CompetenceListAuthorityGroupDal.Instance.UpdateSingleDoorGroupName(model.DoorID, model.DoorName);
                        intReturn = DoorListDal.Instance.Update(model, "doorid", model.DoorID.ToString());
                        if (intReturn > 0)
                        {
                            ts.Complete();
                            resultCode = "UpdateSuccess";
                        }
                    }
                }
                else
                {
                    // intReturn is still 0 here, so this reply reports Success false.
                    return new JsonMessage { Data = strIP, Message = "ipexists", Success = intReturn > 0 }.ToString();
                }
            }
            return new JsonMessage { Data = intReturn.ToString(), Message = resultCode, Success = intReturn > 0 }.ToString();
        }

        /// <summary>
        /// 无卡管制时间段验证
        /// </summary>
        /// <returns></returns>
        private bool CheckData(string NoRemoteTime1, string NoRemoteTime2, string NoRemoteTime3, string NoRemoteTime4, ref string errcode)
        {
            // First pass rejects any non-empty slot whose text exactly equals another slot's text,
            // with code 5020001; empty slots are not checked themselves.
            if (!string.IsNullOrEmpty(NoRemoteTime1))
            {
                if (NoRemoteTime1 == NoRemoteTime2 || NoRemoteTime1 == NoRemoteTime3 || NoRemoteTime1 == NoRemoteTime4)
                {
                    errcode = "5020001";
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(NoRemoteTime2))
            {
                if (NoRemoteTime2 == NoRemoteTime1 || NoRemoteTime2 == NoRemoteTime3 || NoRemoteTime2 == NoRemoteTime4)
                {
                    errcode = "5020001";
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(NoRemoteTime3))
            {
                if (NoRemoteTime3 == NoRemoteTime1 || NoRemoteTime3 == NoRemoteTime2 || NoRemoteTime3 == NoRemoteTime4)
                {
                    errcode = "5020001";
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(NoRemoteTime4))
            {
                if (NoRemoteTime4 == NoRemoteTime1 || NoRemoteTime4 == NoRemoteTime2 || NoRemoteTime4 == NoRemoteTime3)
                {
                    errcode = "5020001";
                    return false;
                }
            }
            // Each slot is expected as "start-end"; splitting on "-" with empty entries removed
            // gives two parts for a filled slot and none for an empty or null one, which the
            // validators then let pass.
            string[] arrTime1 = (NoRemoteTime1 ?? string.Empty).Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            string[] arrTime2 = (NoRemoteTime2 ?? string.Empty).Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            string[] arrTime3 = (NoRemoteTime3 ?? string.Empty).Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            string[] arrTime4 = (NoRemoteTime4 ?? string.Empty).Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            // Code 5020002 means some slot's start is not before its end, e.g. "12:00-08:00"; a
            // part Convert.ToDateTime cannot parse throws instead of yielding a code.
            if (ValidDateTime(arrTime1) || ValidDateTime(arrTime2) || ValidDateTime(arrTime3) || ValidDateTime(arrTime4))
            {
                errcode = "5020002";
                return false;
            }
            // Only neighbouring slots are compared, end of the earlier against start of the later:
            // "08:00-12:00" then "11:00-13:00" gives 12:00 >= 11:00 and code 5020003, as does a
            // slot starting exactly when the previous ends. An empty slot makes both comparisons
            // involving it pass, so slot 1 is not compared with slot 3 when slot 2 is empty.
            if (ValidJoinDateTime(arrTime1, arrTime2) || ValidJoinDateTime(arrTime2, arrTime3) || ValidJoinDateTime(arrTime3, arrTime4))//验证时间段交叉
            {
                errcode = "5020003";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 验证时间段(开始时间大于是结束时间)
        /// </summary>
        /// <returns></returns>
        private bool ValidDateTime(string[] arr)
        {
            // Fewer than two parts means an empty slot, which passes; true here means the slot is
            // invalid.
            if (arr.Length <= 1) { return false; }
            DateTime sdate1 = Convert.ToDateTime(arr[0]);
            DateTime edate1 = Convert.ToDateTime(arr[1]);
            if (sdate1 >= edate1) { return true; }
            return false;
        }

        /// <summary>
        /// 验证时间段(结束、开始时间大于是结束时间)
        /// </summary>
        /// <returns></returns>
        private bool ValidJoinDateTime(string[] arrForm, string[] arrTo)
        {
            // Returns true, a clash, when the earlier slot ends at or after the later one starts;
            // with fewer than two parts on either side there is nothing to compare.
            if (arrForm.Length <= 1 || arrTo.Length <= 1) { return false; }
            DateTime fromDate = Convert.ToDateTime(arrForm[1]);
            DateTime toDate = Convert.ToDateTime(arrTo[0]);
            if (fromDate >= toDate) { return true; }
            return false;
        }


        /// <summary>
        /// 更新选择的门
        /// </summary>
        /// <param name="DoorIDs"></param>
        /// <param name="fields"></param>
        public void Update(string DoorIDs, string fields, List<TimeIntervalModel> listModel)
        {
            // Each comma-separated id goes through GetInt and the results are joined again, so the
            // IN list is built from GetInt's integers rather than the caller's raw text.
            string safeDoorIDs = string.Join(",", DoorIDs.Split(',').Select(n => n.GetInt()));
            var filter = string.Format(" AND DoorID IN ({0})", safeDoorIDs); // 修改选择的门
            // fields is passed through to UpdateFields unchanged for all chosen doors; nothing is
            // written when either string is empty.
            if (fields.Length > 0 && DoorIDs.Length > 0)
            {
                DoorListDal.Instance.UpdateFields("DoorList", fields, filter);
            }

            if (DoorIDs.Length > 0)
            {
                // The cast requires the shared database to be a SqlServerDatabase and throws
                // InvalidCastException otherwise.
                SqlServerDatabase server = (SqlServerDatabase)DataBaseCom._db;
                // Creates an empty temp table #T with TimeInterval's columns, since WHERE 1=2
                // selects no rows.
                string strTemp = "SELECT * INTO #T FROM TimeInterval WHERE 1=2";
                // Cross-joins each chosen door with every staged interval into #S, e.g. 2 doors
                // and 3 intervals give 6 rows, then MERGE updates the TimeInterval row matching
                // device, door, category and sort order, or inserts one when none exists.
                string where = string.Format(@"SELECT D.DeviceID,d.DoorNo,T.Category,T.SortOrder,T.TimeStart,t.TimeEnd,t.CreateBy,t.CreateDate INTO #S 
FROM DoorList D INNER JOIN #T T ON 1=1 WHERE D.DoorID IN ({0});
MERGE INTO TimeInterval TI USING #S T ON TI.DeviceID=T.DeviceID AND TI.DoorNo=T.DoorNo
AND TI.Category=T.Category AND TI.SortOrder=T.SortOrder
WHEN MATCHED THEN UPDATE SET TimeStart=T.TimeStart,TimeEnd=T.TimeEnd,CreateBy=T.CreateBy,CreateDate=T.CreateDate
WHEN NOT MATCHED THEN INSERT (DeviceID,DoorNo,Category,SortOrder,TimeStart,TimeEnd,CreateBy,CreateDate)
VALUES(T.DeviceID,T.DoorNo,T.Category,T.SortOrder,T.TimeStart,T.TimeEnd,T.CreateBy,T.CreateDate);", safeDoorIDs);
                // Temp tables belong to the connection that created them, so creating #T, filling
                // it and merging must all run on this one opened connection.
                using (System.Data.SqlClient.SqlConnection con = server.GetConnection())
                {
                    con.Open();
                    server.ExecuteNonQuery(strTemp, con);
                    foreach (TimeIntervalModel m in listModel)
                    {
                        // Positional insert in TimeInterval's column order; the two leading zeros
                        // only fill its first two columns, because #S takes DeviceID and DoorNo
                        // from DoorList, not from #T.
                        string sqlInsert = (string.Format("INSERT INTO #T VALUES(0,0,{0},{1},'{2}','{3}',{4},'{5}')"
            , m.Category, m.SortOrder, Convert.ToString(m.TimeStart).Replace("'", "''"), Convert.ToString(m.TimeEnd).Replace("'", "''"), m.CreateBy, m.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")));
                        server.ExecuteNonQuery(sqlInsert, con);
                    }
                    server.ExecuteNonQuery(where, con);
                }
            }
        }

        /// <summary>
        /// 更新门开放时段
        /// </summary>
        /// <param name="doorId"></param>
        /// <param name="mods"></param>
        private void AddDoorTimes(int doorId, List<DoorList_TimeModel> mods)
        {
            try
            {
                // Runs only in the banking configuration, with at least one entry and a positive
                // door id; the door's existing rows are deleted first, so the list replaces them
                // rather than adding to them.
                if (ConfigHelper.IsBankingVersion() && mods.Count > 0 && doorId > 0)
                {
                    DoorList_TimeDal.Instance.Delete(doorId);
                    for (int i = 0; i < mods.Count; i++)
                    {
                        DoorList_TimeDal.Instance.InsertIdentityBy(mods[i], "doorid");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller gets no sign that the replace
                // failed.
                LogHelper.logger.Error("新增开放时间段/管制时间段出现异常错误.", ex);
            }
        }
    }
}
