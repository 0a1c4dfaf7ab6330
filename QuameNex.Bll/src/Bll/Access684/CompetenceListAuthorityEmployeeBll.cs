/*
 * Reads employee authorization records through the data-access singleton or through SQL, and turns
 * a leave request into device tasks. AskForLeave inserts a leave row and finds or creates the
 * "AskForLeavePerm" group. It copies the permission rows of the group named in the
 * "defaultAsForLeaveGroupId" option into one SetCompetence task per device. It then queues one
 * SetEmpCompetence task for each of those same devices, carrying the employee's card and the leave
 * window. The second step uses the device dictionary filled by the first, so if no group id or no
 * permission rows come back, no employee task is queued.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using System;


namespace QuameNex.Bll.Access684
{
    public class CompetenceListAuthorityEmployeeBll
    {
        public static CompetenceListAuthorityEmployeeBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<CompetenceListAuthorityEmployeeBll>.Instance; }
        }
        
        public IEnumerable<CompetenceListAuthorityEmployeeModel> GetAll()
        {
            return CompetenceListAuthorityEmployeeDal.Instance.GetAll();
        }

        /// <summary>
        /// The where text goes unchanged to the data layer.
        /// </summary>
        public IEnumerable<CompetenceListAuthorityEmployeeModel> GetWhere(string where)
        {
            return CompetenceListAuthorityEmployeeDal.Instance.GetWhere(where);
        }

        public IEnumerable<CompetenceListAuthorityEmployeeModel> Get(string CardID)
        {
            return CompetenceListAuthorityEmployeeDal.Instance.Get(CardID);
        }

        /// <summary>
        /// 根据权限组ID获取人员
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<CompetenceListAuthorityEmployeeModel> GetByGroupId(int groupId)
        {
            // Finds employees linked to the group through
            // CompetenceListAuthorityRight.EmployeeRightId. groupId is an int, so only a number is
            // formatted into the SQL.
            var sql = string.Format(@"SELECT CE.* FROM CompetenceListAuthorityEmployee CE 
INNER JOIN CompetenceListAuthorityRight CR ON CR.EmployeeRightId=CE.Id
WHERE CR.CompetenceListAuthorityGroupId={0}",groupId);
            return DataBaseCom._db.ExecuteReader<CompetenceListAuthorityEmployeeModel>(sql, null);
        }


        public void AskForLeave(string empNo,string startTime,string endTime)
        {
            // The INSERT and SELECT @@Identity run in one batch, so the scalar is the id of the
            // new leave row. The text arguments have their quotes doubled first.
            var sql = string.Format("INSERT INTO AskForLeave (EmpNo,StartTime,EndTime)VALUES('{0}','{1}','{2}') SELECT @@Identity", EscapeSqlText(empNo), EscapeSqlText(startTime), EscapeSqlText(endTime));
            var id = Convert.ToInt32(DataBaseCom._db.ExecuteScalar(sql));
            var groupId = OptionBll.Get("defaultAsForLeaveGroupId");

            // Only a positive key leads to permission tasks being built.
            var newGroupId = CompetenceGroupDBll.Instance.SaveOrFindKey("AskForLeavePerm");
            var dictDevsn = new Dictionary<int, string>();
            if (newGroupId > 0)
            {
                // One task object is reused for every device, so each insert stores whatever
                // DeviceID, serial and contents are set at that moment.
                var task = new DeviceTaskModel
                {
                    TaskCommand = "SetCompetence",
                    TaskName = "设置权限组-公共",
                    ActionType = true,
                    TaskStatus = 0,
                    TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                };

                // The rows come from the default group, but PermID is the new group's key, so the
                // device receives the default group's doors under the leave group id. GroupMethod
                // joins three values as "a-b-c" and RemoteConfirm joins two as "a,b".
                sql = string.Format(@"select {0} AS PermID,DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl,
							D.DeviceID,D.DeviceSerialNumber
                            from CompetenceListAuthority a
                            inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo
                            INNER JOIN DeviceList D ON D.DeviceID=a.DeviceID
							WHERE a.ObjectID={1}", newGroupId, groupId);
                var querys = DataBaseCom._db.ExecuteDataTable(sql).Select().ToList();  //先转换成Select.
                // Rows are grouped by device, so a default group spread over 3 devices yields 3
                // tasks, each holding only that device's doors.
                var groups = querys.GroupBy(x => x["DeviceID"].ToString());
                foreach (var devTables in groups)
                {
                    task.DeviceID = ConvertHelper.ToInt32(devTables.Key,0);
                    task.DeviceSerialNumber = devTables.First()["DeviceSerialNumber"].ToString();
                    dictDevsn.Add(task.DeviceID, task.DeviceSerialNumber);
                    // DeviceID and the serial number are already carried on the task, so those
                    // columns are removed from the payload table.
                    var dt = devTables.ToList().CopyToDataTable();
                    dt.Columns.Remove("DeviceID");
                    dt.Columns.Remove("DeviceSerialNumber");
                    task.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", dt);
                    // The replacement is textual and runs over the whole JSON, turning every
                    // "True" or "False" into 1 or 0.
                    task.TaskContents = task.TaskContents.Replace("True", "1").Replace("False", "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
                }
            }

            // This step runs only when at least one device got a permission task.
            if (dictDevsn.Count > 0)
            {
                var task2 = new DeviceTaskModel
                {
                    TaskCommand = "SetEmpCompetence",
                    TaskName = "设置人员权限-公共",
                    ActionType = true,
                    TaskStatus = 0,
                    TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                };
                // CONVERT style 20 formats the leave start and end as "yyyy-mm-dd hh:mi:ss" for
                // ValidPeriodStart and ValidPeriodEnd, and PermID again carries the new group key.
                sql =
                    string.Format(
                        @"select E.CardID,0 UserState,1 as Arming,'' as ValidTimes,{0} AS PermID,'' AS Passwd,'' AS DuressPwd,EmpName AS Name,
CONVERT(varchar(100), AFL.EndTime, 20) AS ValidPeriodEnd,'0' AS OpenDoorTime,CONVERT(varchar(100), AFL.StartTime, 20) AS ValidPeriodStart,1 AS AntiPassEnable 
FROM AskForLeave AFL INNER JOIN Employee E ON AFL.EmpNo=E.EmpNo WHERE AFL.Id={1}",
                        newGroupId, id);  //表：TabUserPermInfo

                var userPermInfoTable = DataBaseCom._db.ExecuteDataTable(sql);
                // The inner join on Employee yields no row when EmpNo matches no employee. In that
                // case the SetCompetence tasks already inserted stay queued.
                if (userPermInfoTable.Rows.Count == 0)  //若没有数据则直接返回。。。
                {
                    return;
                }
                // Only row 0's CardID is rewritten by FunTools.GenerateCardID before serializing.
                userPermInfoTable.Rows[0]["CardID"] =FunTools.GenerateCardID(userPermInfoTable.Rows[0]["CardID"].ToString()); 
                foreach (var dict in dictDevsn)
                {
                    task2.DeviceID = ConvertHelper.ToInt32(dict.Key,0);
                    task2.DeviceSerialNumber = dict.Value;
                    // The same user table is sent to every device that received the group.
                    task2.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo",userPermInfoTable);
                    task2.TaskContents = task2.TaskContents.Replace("True", "1").Replace("False", "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(task2, "taskid");
                }
            }
        }

        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value stays inside its SQL string literal, for
            // example "it's" becomes "it''s". Null is passed through, and string.Format writes it
            // as empty.
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// 获取部门下的授权Id集
        /// </summary>
        /// <param name="dptId"></param>
        /// <returns></returns>
        public List<int> GetIdsByDepartmentId(int dptId)
        {
            // Employees are matched to the department through Employee.DptID.
            var sql = string.Format(@"SELECT CE.Id FROM CompetenceListAuthorityEmployee CE
INNER JOIN Employee E ON E.EmpId=CE.EmployeeId 
INNER JOIN Department D ON D.DptID=E.DptID
WHERE D.DptID={0}", dptId);
            var dt = DataBaseCom._db.ExecuteDataTable(sql, null);
            var list = new List<int>();
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                // An Id that cannot be converted becomes 0.
                list.Add(ConvertHelper.ToInt32(dt.Rows[i]["Id"], 0));
            }
            return list;
        }

        /// <summary>
        /// 获取部门下的授权集
        /// </summary>
        /// <param name="dptId"></param>
        /// <returns></returns>
        public List<CompetenceListAuthorityEmployeeModel> GetByDepartmentId(int dptId)
        {
            var sql = string.Format(@"SELECT CE.* FROM CompetenceListAuthorityEmployee CE
INNER JOIN Employee E ON E.EmpId=CE.EmployeeId 
INNER JOIN Department D ON D.DptID=E.DptID
WHERE D.DptID={0}", dptId);
            return DataBaseCom._db.ExecuteReader<CompetenceListAuthorityEmployeeModel>(sql, null).ToList();
        }
    }
}
