/*
 * Builds the permission rows sent to a device. For a DeviceID it joins the groups' CompetenceListD
 * links to their CompetenceList rules and to the device's DoorList entries. Each rule is flattened
 * into one row with PermID, ReaderID, a dash-joined GroupMethod and a comma-joined RemoteConfirm.
 * Variants narrow the result by category, by a comma-separated employee ID list, by a non-zero
 * PermChild1, or by one group across its devices. Person permissions (category 1) come from
 * EmpCompetenceList instead, and integer lists pass through FilterIds before entering the SQL
 * text.
 */
using System.Data;
using System.Linq;
using QuameNex.Access684.Model;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class DeviceCompetenceListDal : QuameNex.Common.Data.BaseRepository<DeviceCompetenceListModel>
    {
        #region 实现单例
        public static DeviceCompetenceListDal Instance
        {
            get { return SingletonProvider<DeviceCompetenceListDal>.Instance; }
        }
        #endregion

        /// <summary>
        /// 通过设备ID获取门数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDeviceDoor(int DeviceID)
        {
            // Door numbers of one device, ordered by DoorID rather than by DoorNo.
            string sqlstr = @"select DoorNo from DoorList where DeviceID=@DeviceID order by DoorID asc";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID });
        }

        /// <summary>
        /// 通过设备ID删除权限
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int DeleteDeviceCompetenceListBy(int DeviceID)
        {
            // Clears every DeviceCompetenceList row of the device and returns how many were
            // removed.
            string sqlstr = @"delete DeviceCompetenceList where DeviceID=@DeviceID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { DeviceID });
        }

        /// <summary>
        /// 通过设备退获取对应的授权信息
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDeviceCompetenceListBy(int DeviceID)
        {
            // A rule is returned only if its ValidDoorNo exists as a DoorNo of the same device,
            // because DoorList is joined on both device and door number. GroupMethod1..3 values 1,
            // 0 and 2 become "1-0-2", RemoteConfirm is "Sms,Network" such as "1,0", and a NULL
            // PermServiceCtrl is reported as 0.
            string sqlstr = @"select 
                            CompetenceListD.CompetenceGroupDID as PermID,DoorList.DoorNo as ReaderID,
                            CompetenceList.VerifyMode,CompetenceList.VerifyPasswd,CompetenceList.WeekID,CompetenceList.HolidayID,
                            CompetenceList.GroupID,CompetenceList.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            CompetenceList.PermChild1,CompetenceList.PermChild2,CompetenceList.PermChild3,
                            CompetenceList.PermChild4,CompetenceList.PermChild5,CompetenceList.PermChild6,
                            ISNULL(CompetenceList.PermServiceCtrl,0) as PermServiceCtrl
                            from CompetenceListD
                            inner join CompetenceList on CompetenceListD.CompetenceGroupID=CompetenceList.CompetenceGroupID
                            inner join DoorList on CompetenceListD.DeviceID=DoorList.DeviceID
                            and CompetenceList.ValidDoorNo=DoorList.DoorNo
                            where CompetenceListD.DeviceID=@DeviceID
                            order by CompetenceListD.CompetenceGroupDID asc";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID });
        }

        /// <summary>
        /// 通过设备ID、权限组ID删除对应的授权信息
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="CompetenceGroupID"></param>
        /// <returns></returns>
        public int DeleteDeviceCompetenceListBy(int DeviceID, int CompetenceGroupID)
        {
            // Both integers are formatted into the statement, so only rows matching the device and
            // the group together are deleted.
            string sqlstr = string.Format(@"delete DeviceCompetenceList where DeviceID={0} and CompetenceGroupID={1}",
                DeviceID, CompetenceGroupID);
            return DataBaseCom._db.ExecuteNonQuery(sqlstr);
        }

        /// <summary>
        /// 通过设备ID获取对应的授权信息
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDeviceCompetenceListByPermChild(int DeviceID, int category, int permChild = 1, string empIds = "")
        {
            string whereEC = string.Empty;
            string joinEC = string.Empty;
            // empIds is trimmed before the check, so it must not be null; a blank list leaves both
            // fragments empty, and the query then covers every group linked to the device.
            if (!string.IsNullOrEmpty(empIds.Trim()))
            {
                // The employee filter needs two joins: EmpCompetenceList links the group to
                // employees and Employee supplies E.EmpID for the IN list, so each group then
                // yields one row per listed employee assigned to it.
                whereEC = string.Format(" AND E.EmpID IN({0})", FilterIds(empIds));
                joinEC = @"INNER JOIN EmpCompetenceList EC ON EC.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
							INNER JOIN Employee E ON E.EmpID=EC.EmployeeID";
            }
            // Only PermChild1, GroupMethodOffDuty and OfflineOpenModeEnable are read, and rules
            // whose PermChild1 is '0' are dropped.
            string sqlstr = string.Format(@"select 
                            CompetenceList.PermChild1,CompetenceList.GroupMethodOffDuty,CompetenceList.OfflineOpenModeEnable
                            from CompetenceListD
                            inner join CompetenceList on CompetenceListD.CompetenceGroupID=CompetenceList.CompetenceGroupID
                            inner join DoorList on CompetenceListD.DeviceID=DoorList.DeviceID
                            and CompetenceList.ValidDoorNo=DoorList.DoorNo  {0}
                            where CompetenceListD.DeviceID=@DeviceID AND CompetenceList.Category=@Category AND CompetenceList.PermChild1!='0' {1}
                            order by CompetenceListD.CompetenceGroupDID asc", joinEC, whereEC);
            // Category is bound next to DeviceID, so only rules of that category on the device
            // come back.
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID, Category = category });
        }

        /// <summary>
        /// 根据员工ID设备获取对应的授权信息
        /// </summary>
        /// <param name="employeeID"></param>
        /// <param name="deviceId"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public DataTable GetDeviceCompetenceListByPreson(string employeeID, int deviceId, int category)
        {
            // Person permissions link an employee straight to CompetenceList through ObjectID
            // under the same Category. PresonPrmID becomes PermID and ValidDoorNo becomes
            // ReaderID, with no DoorList check. employeeID is filtered to integers first, so "5,6"
            // selects both employees.
            string sqlstr = string.Format(@"select 
                                EmpCompetenceList.PresonPrmID as PermID,
                                CompetenceList.ValidDoorNo as ReaderID,
                                CompetenceList.VerifyMode,CompetenceList.VerifyPasswd,CompetenceList.WeekID,CompetenceList.HolidayID,
                                CompetenceList.GroupID,CompetenceList.SameGroup,
                                Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                                Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                                CompetenceList.PermChild1,CompetenceList.PermChild2,CompetenceList.PermChild3,
                                CompetenceList.PermChild4,CompetenceList.PermChild5,CompetenceList.PermChild6,
                                ISNULL(CompetenceList.PermServiceCtrl,0) as PermServiceCtrl
                                from  EmpCompetenceList 
                                inner join CompetenceList on EmpCompetenceList.EmployeeID=CompetenceList.ObjectID and CompetenceList.Category=@Category
                                where EmpCompetenceList.EmployeeID in({0}) and  EmpCompetenceList.Category=@Category
                                    AND CompetenceList.DeviceID=@DeviceID
                                order by EmpCompetenceList.CompetenceGroupDID asc", FilterIds(employeeID));
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { Category = category, DeviceID = deviceId });
        }

        /// <summary>
        /// 根据员工ID设备获取对应的授权信息
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="category">1:员工,2:门禁,3:通道,4:相机 11、游客权限</param>
        /// <param name="empIds">要授权的人员ID集合,用”,“分割</param>
        /// <returns></returns>
        public DataTable GetDeviceCompetenceListBy(int DeviceID, int category, string empIds = "")
        {
            string whereEC = string.Empty;
            string joinEC = string.Empty;
            string whereECs = string.Empty;
            // Same empty-list rule as GetDeviceCompetenceListByPermChild: empIds must not be null,
            // and a blank value leaves every filter fragment empty.
            if (!string.IsNullOrEmpty(empIds.Trim()))
            {
                whereEC = string.Format(" AND E.EmpID IN({0})", FilterIds(empIds));
                joinEC = @"INNER JOIN EmpCompetenceList EC ON EC.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
							INNER JOIN Employee E ON E.EmpID=EC.EmployeeID";
                // whereECs is the join the category 1 query needs for whereEC's E.EmpID condition,
                // because that query starts from EmpCompetenceList and has no CompetenceListD to
                // attach joinEC to.
                whereECs = "INNER JOIN Employee E ON E.EmpID=EmpCompetenceList.EmployeeID";
            }
            // RemoteConfirm depends on RemoteConfirmNetwork: when it is 1 the pair is Sms and
            // Network, e.g. "0,1". Otherwise the second value is RequestConfirm, so Sms 1, Network
            // 0 and RequestConfirm 1 give "1,1".
            string sqlstr = string.Format(@"select 
                            CompetenceListD.CompetenceGroupDID as PermID,DoorList.DoorNo as ReaderID,
                            CompetenceList.VerifyMode,CompetenceList.VerifyPasswd,CompetenceList.WeekID,CompetenceList.HolidayID,
                            CompetenceList.GroupID,CompetenceList.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            (CASE RemoteConfirmNetwork WHEN 1 THEN Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) 
                             ELSE Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RequestConfirm) END) as RemoteConfirm,
                            CompetenceList.PermChild1,CompetenceList.PermChild2,CompetenceList.PermChild3,
                            CompetenceList.PermChild4,CompetenceList.PermChild5,CompetenceList.PermChild6,
                            ISNULL(CompetenceList.PermServiceCtrl,0) as PermServiceCtrl
                            from CompetenceListD
                            inner join CompetenceList on CompetenceListD.CompetenceGroupID=CompetenceList.CompetenceGroupID
                            inner join DoorList on CompetenceListD.DeviceID=DoorList.DeviceID and CompetenceList.ValidDoorNo=DoorList.DoorNo {0}
                            where CompetenceListD.DeviceID=@DeviceID AND CompetenceList.Category=@Category {1}
                            order by CompetenceListD.CompetenceGroupDID asc", joinEC, whereEC);
            // Category 1 replaces the group-based query with the person-based one, keyed on
            // EmpCompetenceList and CompetenceList.ObjectID as in GetDeviceCompetenceListByPreson,
            // but with the conditional RemoteConfirm and the optional employee filter.
            if (category == 1)
            {
                sqlstr = string.Format(@"select 
                            EmpCompetenceList.PresonPrmID as PermID,
                            CompetenceList.ValidDoorNo as ReaderID,
                            CompetenceList.VerifyMode,CompetenceList.VerifyPasswd,CompetenceList.WeekID,CompetenceList.HolidayID,
                            CompetenceList.GroupID,CompetenceList.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            (CASE RemoteConfirmNetwork WHEN 1 THEN Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) 
                             ELSE Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RequestConfirm) END) as RemoteConfirm,
                            CompetenceList.PermChild1,CompetenceList.PermChild2,CompetenceList.PermChild3,
                            CompetenceList.PermChild4,CompetenceList.PermChild5,CompetenceList.PermChild6,
                            ISNULL(CompetenceList.PermServiceCtrl,0) as PermServiceCtrl
                            from  EmpCompetenceList 
                            inner join CompetenceList on EmpCompetenceList.EmployeeID=CompetenceList.ObjectID and CompetenceList.Category=@Category {0}
                            where EmpCompetenceList.EmployeeID in(select distinct(EmployeeID) from EmpCompetenceList where Category=1)  
                            and EmpCompetenceList.Category=@Category AND CompetenceList.DeviceID=@DeviceID {1}
                            order by EmpCompetenceList.CompetenceGroupDID asc", whereECs, whereEC);
            }
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID, Category = category });
        }

        /// <summary>
        /// 获取组的授权内容
        /// </summary>
        /// <param name="groupDID"></param>
        /// <returns></returns>
        public DataTable GetGroupPerm(string groupDID)
        {
            // Returns one group's rules across all its devices, each row carrying DeviceID and
            // DeviceSerialNumber so callers can split them per device; the door join and
            // RemoteConfirm rule match the category overload of GetDeviceCompetenceListBy, and
            // groupDID is bound as a parameter.
            string sqlstr = string.Format(@"select D.DeviceID,D.DeviceSerialNumber,
                            CompetenceListD.CompetenceGroupDID as PermID,DoorList.DoorNo as ReaderID,
                            CompetenceList.VerifyMode,CompetenceList.VerifyPasswd,CompetenceList.WeekID,CompetenceList.HolidayID,
                            CompetenceList.GroupID,CompetenceList.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            (CASE RemoteConfirmNetwork WHEN 1 THEN Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) 
                             ELSE Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RequestConfirm) END) as RemoteConfirm,
                            CompetenceList.PermChild1,CompetenceList.PermChild2,CompetenceList.PermChild3,
                            CompetenceList.PermChild4,CompetenceList.PermChild5,CompetenceList.PermChild6,
                            ISNULL(CompetenceList.PermServiceCtrl,0) as PermServiceCtrl
                            from CompetenceListD
                            inner join CompetenceList on CompetenceListD.CompetenceGroupID=CompetenceList.CompetenceGroupID
                            inner join DoorList on CompetenceListD.DeviceID=DoorList.DeviceID and CompetenceList.ValidDoorNo=DoorList.DoorNo
                            INNER JOIN DeviceList D ON D.DeviceID=DoorList.DeviceID
                            where CompetenceListD.CompetenceGroupDID=@groupDID
                            order by CompetenceListD.CompetenceGroupDID asc");
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { groupDID });
        }

        /// <summary>
        /// 只保留逗号分隔的整数编号
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string FilterIds(string ids)
        {
            // Keeps the trimmed comma-separated tokens int.TryParse accepts, so " 4,x, 9" becomes
            // "4,9"; null returns null, and a list with no integer returns an empty string.
            if (ids == null) { return null; }
            return string.Join(",", ids.Split(',').Select(s => s.Trim())
                .Where(s => { int v; return int.TryParse(s, out v); }).ToArray());
        }
    }
}
