/*
 * Reads and updates device event records (the SQL writes the table as DeviceRecordS, devicerecords
 * and DeviceRecords) and builds attendance and presence reports. These reports join the records to
 * DeviceList, DoorList, Employee and Department by serial number and door number. Paged reports
 * stage filtered punches in #Temp, number the groups with ROW_NUMBER, keep one page in #Group and
 * return every punch of those groups. A matching count method runs the same filter for each paged
 * report. Comma-separated record and door IDs pass through ToIdList before entering IN lists.
 */
namespace QuameNex.Access684.Dal
{
    using QuameNex.Access684.Model;
    using QuameNex.Common.Data;
    using QuameNex.Common.Provider;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using QuameNex.Common;
    using QuameNex.Model.Face;
    using QuameNex.Model.Access684;
    using System.Linq;

    public class DeviceRecordSDal : BaseRepository<DeviceRecordSModel>
    {
        #region 单例实体

        public static DeviceRecordSDal Instance { get { return SingletonProvider<DeviceRecordSDal>.Instance; } }

        #endregion

        public DataTable GetDeviceRecordToMedia(int RecID)
        {
            string strSql = @"select VName1,VName2 from DeviceRecordS
                            where RecordID=@RecordID";
            return _db.ExecuteDataTable(strSql, new { RecordID = RecID });
        }

        public IEnumerable<DeviceRecordSModel> GetTopList(int top, string DeviceSerialNumber)
        {
            // top is an int, so it is concatenated as a number; only event type 19 records for the
            // device come back, newest RecordTime first.
            var strSql = "select top " + top + " * from DeviceRecordS t where t.DeviceSerialNumber=@DeviceSerialNumber and t.eventtype = 19 order by recordtime desc ";
            return GetList(strSql, new { DeviceSerialNumber = DeviceSerialNumber });
        }

        public DataTable GetDeviceRecordByDeviceSerialNumber(string DeviceSerialNumber)
        {
            // Latest event type 22 record for the device, chosen by the highest DeviceRecNo rather
            // than by time; an empty table means there is none.
            string strSql = @"select top 1 * from DeviceRecordS t where t.DeviceSerialNumber=@DeviceSerialNumber and t.EventType=22 order by t.DeviceRecNo desc";
            return _db.ExecuteDataTable(strSql, new { DeviceSerialNumber = DeviceSerialNumber });
        }

        public DataTable GetDeviceRecordBy94(string DeviceSerialNumber)
        {
            string strSql = @"select top 1 * from DeviceRecordS t where t.DeviceSerialNumber=@DeviceSerialNumber and t.EventType=94 order by t.DeviceRecNo desc";
            return _db.ExecuteDataTable(strSql, new { DeviceSerialNumber = DeviceSerialNumber });
        }

        public string GetRecordIDByWhere(string SN, string RecordIndex)
        {
            string strSql = @"select RecordID from devicerecords
                             where DeviceSerialNumber=@SN and DeviceRecNo = @RecordIndex";
            // Returns, as text, the RecordID of the record the device numbered RecordIndex; the
            // other ByWhere methods below use the same serial-number-plus-DeviceRecNo filter.
            return _db.ExecuteFiledValue(strSql, new { SN = SN, RecordIndex = RecordIndex });
        }

        public DataTable GetDataTableByWhere(string SN, string RecordIndex)
        {
            string strSql = @"select * from devicerecords
                             where DeviceSerialNumber=@SN and DeviceRecNo = @RecordIndex";
            return _db.ExecuteDataTable(strSql, new { SN = SN, RecordIndex = RecordIndex });
        }

        public DeviceRecordSModel GetByWhere(string SN, string RecordIndex)
        {
            string strSql = @"select Top 1 * from devicerecords
                             where DeviceSerialNumber=@SN and DeviceRecNo = @RecordIndex";
            // FirstOrDefault yields the type's default when no record matches; top 1 limits the
            // read to one row.
            return _db.ExecuteReader<DeviceRecordSModel>(strSql, new { SN = SN, RecordIndex = RecordIndex }).FirstOrDefault();
        }

        public DataTable GetDeviceRecordByWhere(string where)
        {
            // The derived table r pairs each door with its device's serial number, so the door
            // name is found by serial number plus door number. v is joined separately so the
            // device name still appears when no door matches. The caller's fragment follows WHERE
            // 1=1, so it must be empty or start with AND; rows come back by recordID ascending.
            string strSql = @"SELECT v.DeviceName,r.Doorname,d.EventName,d.RecordTime,d.OperatorState,
                                d.OperatorName,d.OperatorTime,d.recordID
                                FROM devicerecords d
	                                LEFT JOIN (SELECT D.DeviceSerialNumber, D.DeviceName, r.Doorname, r.doorno
		                                FROM DeviceList d, Doorlist r
		                                WHERE d.Deviceid = r.deviceid
		                                ) r ON d.DeviceSerialNumber = r.DeviceSerialNumber
		                                AND d.doorno = r.doorno
	                                LEFT JOIN DeviceList v ON d.DeviceSerialNumber = v.DeviceSerialNumber
                                WHERE 1=1 " + where + " ORDER BY d.recordID";
            return _db.ExecuteDataTable(strSql);
        }

        public DataTable GetARResults()
        {
            string strSql = "select * from ARResults";
            return _db.ExecuteDataTable(strSql);
        }

        public int GetARResultsCount(string Remark)
        {
            string strSql = @"select count(*) from ARResults where Remark=@Remark";
            // count(*) comes back as an int, which the unboxing cast needs; 0 means no ARResults
            // row has this remark.
            return (int)_db.ExecuteScalar(strSql, new { Remark = Remark });
        }

        public int AddARResults(string Remark)
        {
            string strSql = @"insert into ARResults(Remark)
                                            values(@Remark)";
            return _db.ExecuteNonQuery(strSql, new { Remark = Remark });
        }

        public int UpdateAlarmResult(string OperatorName, string OperatorState, string RecordID, string reason = "")
        {
            // Only records whose operatorstate is NULL or empty change, so a record already
            // handled keeps its first operator. Example: RecordID "10,11" with 11 already handled
            // changes only record 10. The time is the local clock as yyyy-MM-dd HH:mm:ss.
            string strSql = $@"update DeviceRecordS set OperatorName =@OperatorName,OperatorState=@OperatorState,OperatorTime =@OperatorTime,OperatorIP=@OperatorIP,OpenDoorReason=@OpenDoorReason where RecordID in ({ToIdList(RecordID)}) and isnull(operatorstate,'')='' ";
            return _db.ExecuteNonQuery(strSql, new { OperatorName = OperatorName, OperatorState = OperatorState, OperatorTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), OperatorIP = PublicMethod.GetClientIP(), OpenDoorReason = reason });
        }

        public int UpdatePic(string RecordID, string PName1 = "", string PName2 = "")
        {
            // Both picture names are always written, so an omitted name replaces the stored one
            // with an empty string.
            string strSql = $@"update DeviceRecordS set PName1 =@PName1,PName2=@PName2 where RecordID in ({ToIdList(RecordID)})";
            return _db.ExecuteNonQuery(strSql, new { PName1 = PName1, PName2 = PName2 });
        }

        public int UpdateCardId(int recordID, string cardId)
        {
            string strSql = $@"update DeviceRecordS set CardID=@cardId where RecordID={recordID}";
            return _db.ExecuteNonQuery(strSql, new { cardId = cardId });
        }

        public int UpdateTemperature(string recordID, string temperature, int isException)
        {
            // isException goes straight into TemperatureState as an integer, while the temperature
            // text and record ID are bound.
            string strSql = $@"update DeviceRecordS set Temperature=@temperature,TemperatureState={isException} where RecordID=@recordID";
            return _db.ExecuteNonQuery(strSql, new { temperature = temperature, recordID = recordID });
        }

        #region 更新身份认证记录
        /// <summary>
        /// 更新身份认证记录
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        public int SaveAuthenticateLog(int recordID, AuthenticateLog mod)
        {
            // One batch sets the record's EmpName to the authenticated name and inserts a
            // FaceDevAuthenticateLog row for the same record. Its select @@identity then returns
            // the new log Id, which ConvertHelper turns into the int result. That Id is what
            // UpdateAuthenticateLog takes to attach the log to another record.
            string strSql = @"UPDATE DeviceRecordS SET EmpName=@user_name WHERE RecordID=@recordId;
INSERT INTO FaceDevAuthenticateLog (recordId,[user_name],user_sex,[user_id],user_nation,user_birth,validity_time,user_address,verity_type,
verity_result,verity_time,user_photo,verity_photo,deviceName,doorName)
VALUES(@recordId,@user_name,@user_sex,@user_id,@user_nation,@user_birth,@validity_time,@user_address,@verity_type,
@verity_result,@verity_time,@user_photo,@verity_photo,@deviceName,@doorName) select @@identity;";
            var model = new { recordId = recordID, user_name = mod.user_name, user_sex = mod.user_sex, user_id = mod.user_id, user_nation = mod.user_nation, user_birth = mod.user_birth, validity_time = mod.validity_time, user_address = mod.user_address, verity_type = mod.verity_type, verity_result = mod.verity_result, verity_time = mod.verity_time, user_photo = mod.user_photo, verity_photo = mod.verity_photo, deviceName = mod.deviceName, doorName = mod.doorName };
            return ConvertHelper.ToInt32(_db.ExecuteScalar(strSql, model));
        }
        #endregion

        #region 更新身份认证记录
        /// <summary>
        /// 更新身份认证记录
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="authenticateLogId"></param>
        /// <returns></returns>
        public int UpdateAuthenticateLog(int recordID, int authenticateLogId)
        {
            // Re-points an existing authentication log, found by the Id SaveAuthenticateLog
            // returned, to another record; the record ID is written as a quoted literal.
            string strSql = $@"update FaceDevAuthenticateLog set recordId='{recordID}' where Id={authenticateLogId}";
            return _db.ExecuteNonQuery(strSql);
        }
        #endregion


        public int UpdateVideo(string RecordID, string VName1 = "", string VName2 = "")
        {
            string strSql = $@"update DeviceRecordS set VName1 =@VName1,VName2 =@VName2 where RecordID in ({ToIdList(RecordID)})";
            return _db.ExecuteNonQuery(strSql, new { VName1 = VName1, VName2 = VName2 });
        }

        public string GetPname1ByWhere(string SN, string RecordIndex)
        {
            string strSql = @"select Pname1 from devicerecords
                             where DeviceSerialNumber=@SN and DeviceRecNo = @RecordIndex";
            return _db.ExecuteFiledValue(strSql, new { SN = SN, RecordIndex = RecordIndex });
        }

        public IEnumerable<DeviceRecordSModel> GetKQList(string strWhere)
        {
            // Keeps only records from doors whose CheckFlag is 1, matching a record to its door by
            // serial number and door number; strWhere follows WHERE 1=1 and must be empty or start
            // with AND.
            string strSql = "select * from DeviceRecordS s inner join(select dev.DeviceSerialNumber,door.DoorNo from DeviceList dev left join DoorList door on dev.DeviceID = door.DeviceID where CheckFlag =1) d on s.DeviceSerialNumber = d.DeviceSerialNumber and s.DoorNo = d.DoorNo  where 1=1 " + strWhere;
            return GetList(strSql, new { });
        }

        public string GetFunctionTypeByWhere(string SN, string RecordIndex)
        {
            string strSql = @"select FunctionType from devicerecords
                             where DeviceSerialNumber=@SN and DeviceRecNo = @RecordIndex";
            return _db.ExecuteFiledValue(strSql, new { SN = SN, RecordIndex = RecordIndex });
        }

        /// <summary>
        /// 取最新的几条数据：用于实时监控
        /// </summary>
        /// <param name="top"></param>
        /// <param name="DeviceSerialNumber"></param>
        /// <param name="recordID"></param>
        /// <returns></returns>
        public IEnumerable<DeviceRecordSModel> GetTopList(int top, string DeviceSerialNumber, int recordID)
        {
            // Polling query: pass the highest recordID already shown to get up to top newer
            // records. Example: top 10 and recordID 500 return at most ten records with IDs above
            // 500, highest first.
            var strSql = "select top " + top + " * from DeviceRecordS t where t.DeviceSerialNumber=@DeviceSerialNumber and t.recordID >@recordID order by recordID desc ";
            return GetList(strSql, new { DeviceSerialNumber = DeviceSerialNumber, recordID = recordID });
        }

        /// <summary>
        /// 取最新的几条数据：用于实时监控
        /// </summary>
        /// <param name="DeviceSerialNumber"></param>
        /// <param name="DoorNo"></param>
        /// <returns></returns>
        public IEnumerable<DeviceRecordSModel> GetTopList(string DeviceSerialNumber, int DoorNo)
        {
            var strSql = "select top 1 * from DeviceRecordS t where t.DeviceSerialNumber=@DeviceSerialNumber and t.DoorNo =@DoorNo order by recordID desc ";
            return GetList(strSql, new { DeviceSerialNumber = DeviceSerialNumber, DoorNo = DoorNo });
        }
        
        public DataTable GetStayEmployee(string inDoorIds, string outDoorIds)
        {
            // T finds each card's latest RecordTime over records at both in and out doors with the
            // listed event types. The main query joins back to the record at that time but accepts
            // only in doors, so a card whose last passage was through an out door drops out.
            // Example: in "1,2", out "3"; a card last seen at door 3 is excluded, one last seen at
            // door 1 is listed. Empty outDoorIds leaves {1} blank.
            string strSql = string.Format(@"WITH T AS(SELECT MAX(R.RecordTime) RTime,R.CardID FROM DeviceRecordS R 
INNER JOIN DeviceList RE ON RE.DeviceSerialNumber=R.DeviceSerialNumber
INNER JOIN DoorList RO ON RO.DeviceID=RE.DeviceID AND RO.DoorNo=R.DoorNo AND RO.DoorID IN({0}{1})
WHERE R.CardID!='' AND R.CardID IS NOT NULL 
AND R.EventType IN(0,1,2,3,4,5,6,7,27,99,119) 
GROUP BY R.CardID)
SELECT E.EmpNo,E.EmpName,D.DptName,T.CardID,DO.DoorName,DR.RecordTime,DR.RecordID,DE.DeviceID,DO.DoorID FROM T 
INNER JOIN DeviceRecordS DR ON DR.RecordTime=T.RTime AND DR.CardID=T.CardID 
INNER JOIN DeviceList DE ON DE.DeviceSerialNumber=DR.DeviceSerialNumber
INNER JOIN DoorList DO ON DO.DeviceID=DE.DeviceID AND DO.DoorNo=DR.DoorNo AND DO.DoorID IN({0})
INNER JOIN Employee E ON E.CardID=T.CardID OR E.CardID2=T.CardID OR E.CardID3=T.CardID OR E.CardID4=T.CardID
INNER JOIN Department D ON E.DptID = D.DptID", ToIdList(inDoorIds), string.IsNullOrEmpty(outDoorIds) ? "" : "," + ToIdList(outDoorIds));
            // An employee matches when any of CardID to CardID4 equals the card; inDoorIds must
            // hold at least one ID or ToIdList throws.
            return _db.ExecuteDataTable(strSql);
        }

        public bool IsRequestConfirm(string card, string devId, string doorNo)
        {
            string strSql = @"SELECT CL.RequestConfirm FROM EmpCompetenceList EC
INNER JOIN CompetenceGroupD G ON EC.CompetenceGroupDID=G.CompetenceGroupDID
INNER JOIN CompetenceListD CD ON CD.CompetenceGroupDID=G.CompetenceGroupDID
INNER JOIN CompetenceList CL ON CL.CompetenceGroupID=CD.CompetenceGroupID
WHERE EC.CardNo=@card AND CL.DeviceID=@devId AND ValidDoorNo=@doorNo";
            // Takes RequestConfirm from the first matching row; a null result, meaning no
            // permission row matched, reads as false.
            object ret = _db.ExecuteScalar(strSql, new { card = card, devId = devId, doorNo = doorNo });
            return (ret != null && (bool)ret);
        }

        #region 考勤统计
        public IEnumerable<AttendanceRecord> GetPage_Attendance(string where, int pageIndex, int pageSize, string orderField, string orderType)
        {
            // #Temp holds punches with FunctionType 0 at check doors by checked employees,
            // narrowed by the caller's AND fragment. The CTE numbers each employee-day, taken from
            // the first ten characters of RecordTime, by orderField and orderType, so orderField
            // must be EmpNo or Date. Example: pageIndex 2, pageSize 20 keeps numbers 21 to 40. The
            // final select returns all punches of those employee-days.
            string strSql = string.Format(@"SELECT E.EmpNo,E.EmpName,DT.DptName,RecordTime,DO.DoorName,DO.AttendanceIO INTO #Temp FROM DeviceRecordS DR 
INNER JOIN DeviceList DE ON DR.DeviceSerialNumber=DE.DeviceSerialNumber
INNER JOIN DoorList DO ON DO.DoorNo=DR.DoorNo AND DE.DeviceID=DO.DeviceID
INNER JOIN Employee E ON E.EmpID=DR.EmpID AND DR.FunctionType=0
INNER JOIN Department DT ON DT.DptID=E.DptID
WHERE DO.CheckFlag=1 AND E.IsCheck=1 {0}
ORDER BY E.EmpNo,RecordTime;

with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr
from (SELECT EmpNo,SUBSTRING(RecordTime,1,10) [Date] FROM #Temp GROUP BY EmpNo,SUBSTRING(RecordTime,1,10)) a)
select * INTO #Group from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2})

SELECT T.* FROM #Temp T INNER JOIN #Group G ON T.EmpNo=G.EmpNo AND SUBSTRING(T.RecordTime,1,10)=G.[Date]", where, pageIndex, pageSize, orderField, orderType);
            return _db.ExecuteReader<AttendanceRecord>(strSql);
        }

        public int GetCount_Attendance(string where)
        {
            // Counts employee-days under the same filter as GetPage_Attendance, so page totals
            // line up with it.
            string strSql = string.Format(@"SELECT E.EmpNo,E.EmpName,DT.DptName,RecordTime,DO.DoorName INTO #Temp FROM DeviceRecordS DR 
INNER JOIN DeviceList DE ON DR.DeviceSerialNumber=DE.DeviceSerialNumber
INNER JOIN DoorList DO ON DO.DoorNo=DR.DoorNo AND DE.DeviceID=DO.DeviceID
INNER JOIN Employee E ON E.EmpID=DR.EmpID AND DR.FunctionType=0
INNER JOIN Department DT ON DT.DptID=E.DptID
WHERE DO.CheckFlag=1 AND E.IsCheck=1 {0}
ORDER BY E.EmpNo,RecordTime;
SELECT COUNT(*) FROM(SELECT EmpNo,SUBSTRING(RecordTime,1,10) [Date] FROM #Temp GROUP BY EmpNo,SUBSTRING(RecordTime,1,10)) A", where);
            return (int)_db.ExecuteScalar(strSql);
        }

        public IEnumerable<AttendanceRecord> GetAttendance(string where)
        {
            string strSql = string.Format(@"SELECT E.EmpNo,E.EmpName,DT.DptName,RecordTime,DO.DoorName FROM DeviceRecordS DR 
INNER JOIN DeviceList DE ON DR.DeviceSerialNumber=DE.DeviceSerialNumber
INNER JOIN DoorList DO ON DO.DoorNo=DR.DoorNo AND DE.DeviceID=DO.DeviceID
INNER JOIN Employee E ON E.EmpID=DR.EmpID AND DR.FunctionType=0
INNER JOIN Department DT ON DT.DptID=E.DptID
WHERE DO.CheckFlag=1 AND E.IsCheck=1 {0}", where);
            return _db.ExecuteReader<AttendanceRecord>(strSql);
        }
        #endregion
        #region 签到集合
        public IEnumerable<AttendanceRecord> GetAttence_QHJH(string where, int pageIndex, int pageSize, string orderField, string orderType)
        {
            // Groups only by EmpNo, so a page holds a set of employees with all their punches
            // across every date in the filter; orderField can only be EmpNo here.
            string strSql = string.Format(@"SELECT E.EmpNo,E.EmpName,DT.DptName,RecordTime,DO.DoorName,DO.AttendanceIO INTO #Temp FROM DeviceRecordS DR 
INNER JOIN DeviceList DE ON DR.DeviceSerialNumber=DE.DeviceSerialNumber
INNER JOIN DoorList DO ON DO.DoorNo=DR.DoorNo AND DE.DeviceID=DO.DeviceID
INNER JOIN Employee E ON E.EmpID=DR.EmpID AND DR.FunctionType=0
INNER JOIN Department DT ON DT.DptID=E.DptID
WHERE DO.CheckFlag=1 AND E.IsCheck=1 {0}
ORDER BY E.EmpNo,RecordTime;

with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr
from (SELECT EmpNo FROM #Temp GROUP BY EmpNo) a)
select * INTO #Group from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2})

SELECT T.* FROM #Temp T INNER JOIN #Group G ON T.EmpNo=G.EmpNo", where, pageIndex, pageSize, orderField, orderType);
            return _db.ExecuteReader<AttendanceRecord>(strSql);
        }

        public int GetAttenceCount_QHJH(string where)
        {
            string strSql = string.Format(@"SELECT E.EmpNo,E.EmpName,DT.DptName,RecordTime,DO.DoorName INTO #Temp FROM DeviceRecordS DR 
INNER JOIN DeviceList DE ON DR.DeviceSerialNumber=DE.DeviceSerialNumber
INNER JOIN DoorList DO ON DO.DoorNo=DR.DoorNo AND DE.DeviceID=DO.DeviceID
INNER JOIN Employee E ON E.EmpID=DR.EmpID AND DR.FunctionType=0
INNER JOIN Department DT ON DT.DptID=E.DptID
WHERE DO.CheckFlag=1 AND E.IsCheck=1 {0}
ORDER BY E.EmpNo,RecordTime;
SELECT COUNT(*) FROM(SELECT EmpNo FROM #Temp GROUP BY EmpNo) A", where);
            return (int)_db.ExecuteScalar(strSql);
        }
        #endregion
        #region 出勤人数统计
        public DataTable GetAtWorkPeople(int AreaId, string startDate, string endDate, string onWorkTime, string offWorkTime, string dptName)
        {
            // SUBSTRING(RecordTime, 12, 8) takes HH:mm:ss from a yyyy-MM-dd HH:mm:ss string, so
            // the window compares text inclusively, e.g. 08:00:00 to 18:00:00. The date bounds
            // compare strictly against startDate 00:00:00 and endDate 23:59:59.
            string strWhere = string.Format(@"AND A.AreaID={0} AND R.RecordTime>@startTime AND R.RecordTime<@endTime 
AND SUBSTRING(R.RecordTime, 12, 8)>=@onWorkTime AND SUBSTRING(R.RecordTime, 12, 8)<=@offWorkTime", AreaId);
            if (!string.IsNullOrEmpty(dptName))
            {
                strWhere += " AND R.DptName=@dptName";
            }
            // The inner GROUP BY keeps one row per department, day and employee, so COUNT(1) is
            // the number of distinct people per department per day. Example: one employee with
            // three punches on a day counts once.
            string strSql = string.Format(@"SELECT DptName,RecordDate,COUNT(1) PersonCount FROM (
SELECT R.DptName,SUBSTRING(R.RecordTime,1,10) RecordDate,R.EmpID FROM StayAreas A
INNER JOIN StayDoors SD ON A.AreaId=SD.AreaId
INNER JOIN DoorList DR ON DR.DoorId=SD.DoorID
INNER JOIN DeviceList DE ON DE.DeviceID=DR.DeviceID
INNER JOIN DeviceRecordS R ON R.DeviceSerialNumber=DE.DeviceSerialNumber AND R.DoorNo=DR.DoorNo
WHERE R.FunctionType=0 AND R.EventType=0 {0}
GROUP BY R.DptName,SUBSTRING(R.RecordTime,1,10),R.EmpID) T
GROUP BY DptName,RecordDate", strWhere);
            return _db.ExecuteDataTable(strSql, new { startTime = startDate + " 00:00:00", endTime = endDate + " 23:59:59", onWorkTime = onWorkTime ?? "", offWorkTime = offWorkTime ?? "", dptName = dptName ?? "" });
        }

        public List<DeviceRecordSModel> GetAtWorkTime(int AreaId, string startDate, string endDate, string empName, string empNo, string dptName)
        {
            string strWhere = string.Format(@"AND A.AreaID={0} AND R.RecordTime>@startTime AND R.RecordTime<@endTime", AreaId);
            if (!string.IsNullOrEmpty(dptName))
            {
                strWhere += " AND R.DptName=@dptName";
            }
            if (!string.IsNullOrEmpty(empNo))
            {
                strWhere += " AND E.EmpNo=@empNo";
            }
            if (!string.IsNullOrEmpty(empName))
            {
                strWhere += " AND E.EmpName=@empName";
            }
            // The filters follow the last ON clause and so join that INNER JOIN's condition, which
            // filters like a WHERE. Employee number, door name and the stay door's IOFlag are
            // returned under the model's Pname1, Pname2 and IoType.
            string strSql = string.Format(@"SELECT E.EmpNo Pname1,E.EmpName,R.DptName,R.RecordTime,DR.DoorName Pname2,SD.IOFlag IoType FROM DeviceRecords R
INNER JOIN Employee E ON R.EmpId=E.EmpID AND R.FunctionType=0
INNER JOIN DeviceList D ON D.DeviceSerialNumber=R.DeviceSerialNumber
INNER JOIN DoorList DR ON R.DoorNo=DR.DoorNo AND D.DeviceID=DR.DeviceID
INNER JOIN StayDoors SD ON DR.DoorID=SD.DoorId
INNER JOIN StayAreas A ON A.AreaId=SD.AreaId {0}", strWhere);
            // ToList runs the query at once; filters left empty are not added to the SQL, and
            // their parameters go out as empty strings.
            return _db.ExecuteReader<DeviceRecordSModel>(strSql, new { startTime = startDate + " 00:00:00", endTime = endDate + " 23:59:59", dptName = dptName ?? "", empNo = empNo ?? "", empName = empName ?? "" }).ToList();
        }
        #endregion

        private static string ToIdList(string ids)
        {
            var list = new List<string>();
            foreach (var item in (ids ?? string.Empty).Split(','))
            {
                list.Add(long.Parse(item.Trim().Trim('\''), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(",", list);
        }
    }
}
