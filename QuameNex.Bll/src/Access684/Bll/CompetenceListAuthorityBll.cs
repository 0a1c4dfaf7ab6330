/*
 * Manages access-control rule rows (CompetenceListAuthority) and turns them into queued device
 * tasks. Each method reads rule, right, employee or visitor rows through SQL or the Dal
 * singletons, groups the result per device, serialises it as JSON and inserts a DeviceTaskModel
 * row through DeviceTaskDal for each device or batch. Commands are not sent to devices here: each
 * one becomes a task row with TaskStatus 0 that carries the device id, serial number, command name
 * and JSON contents. Add, Update and Delete change rule rows, and Delete and
 * UpdateBatchCompenteneD then queue delete and set tasks so devices follow the change.
 * Comma-separated id strings pass through SafeIds before they reach SQL text, and the PermChild1
 * commands run only when ConfigHelper.IsBankingVersion() is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Access684.Model.Enums;
using QuameNex.Common;
using QuameNex.Model;

namespace  QuameNex.Access684.Bll
{
    /// <summary>
    /// 权限组业务类
    /// </summary>
    public class CompetenceListAuthorityBll
    {
        /// <summary>
        /// 单实例
        /// </summary>
        public static CompetenceListAuthorityBll Instance
        {
            // Returns whatever instance Common.Provider.SingletonProvider keeps for this type. The
            // class has no fields, so all state lives in the database, and each call works only on
            // its arguments and its query results.
            get { return Common.Provider.SingletonProvider<CompetenceListAuthorityBll>.Instance; }
        }

        /// <summary>
        /// 批量增加权限组规则
        /// </summary>
        /// <param name="entity">要增加的权限组规则实体</param>
        /// <param name="deviceWithDoorNo">要增加的设备和门编号列表,如：2-1,3-2 前面是设备编号，后面是门号，中间用“-”分割,门之间用","分开,允许为null</param>
        public bool AddBatchCompenteneD(CompetenceListAuthorityModel entity, string deviceWithDoorNo)
        {
            // Both checks must pass before Add runs. A null entity, or a null or empty door list,
            // returns false without touching the database, while any exception thrown by Add
            // propagates instead of becoming false.
            if (entity == null || string.IsNullOrEmpty(deviceWithDoorNo))
            {
                return false;
            }
            // Add parses the list and inserts or updates one rule row per pair: "2-1,3-2" gives
            // device 2 door 1 and device 3 door 2. No device task is queued on this path.
            Add(entity, deviceWithDoorNo);
            return true;
        }

        /// <summary>
        /// 根据ID来更新权限组和规则关系
        /// </summary>
        /// <param name="entity">要更新的权限组和规则实体，Id不能为空,只更新可编辑的项目。</param>
        /// <returns>更改成功返回true，否则返回fasle</returns>
        public bool UpdateBatchCompenteneD(CompetenceListAuthorityModel entity, int keyValue)
        {
            // keyValue is the rule row Id, not the group ObjectID; zero or a negative value
            // returns false before any write.
            if (entity == null || keyValue <= 0)
            {
                return false;
            }

            // Update copies only the editable settings onto the stored row, and writes nothing
            // when no row has this Id.
            Update(entity, keyValue);

            // The row is read back after Update so DonwloadAuthor works with the stored ObjectID,
            // DeviceID and PermChild1 rather than with the caller's partial entity.
            CompetenceListAuthorityModel permCom=CompetenceListAuthorityDal.Instance.Get(keyValue.ToString(), "id");
            // With operation 0 and isDelete false the delete block in DonwloadAuthor is skipped.
            // The set block then runs when 0 differs from DeviceCommandType.AddPerms, re-queuing
            // SetCompetence and PermChild1 tasks for every device of this rule group.
            DonwloadAuthor(permCom, 0, false);
            return true;
        }

        /// <summary>
        /// 更新权限
        /// </summary>
        private void DonwloadAuthor(CompetenceListAuthorityModel entity, int operation, bool isDelete)
        {
            // Rights rows tie permission ids to a rule group through
            // CompetenceListAuthorityGroupId. When the group has none, the method ends without
            // queuing anything.
            IEnumerable<CompetenceListAuthorityRightModel> employeeRights = CompetenceListAuthorityRightDal.Instance.GetAll(" and CompetenceListAuthorityGroupId =" + entity.ObjectID);
            if (employeeRights != null && employeeRights.Count() > 0)
            {
                // All rule rows of the same group, one per device and door, supply the device list
                // and the PermChild1 values.
                IEnumerable<CompetenceListAuthorityModel> comAutors = CompetenceListAuthorityDal.Instance.GetAll(" and ObjectID =" + entity.ObjectID);
                IEnumerable<int> deviceIds;
                IEnumerable<string> empRightIds, permStrIds;

                
                // Device ids are made distinct. A group with doors 1 and 2 on device 5 and door 1
                // on device 7 yields {5, 7}, so each device gets one set of tasks rather than one
                // per door.
                deviceIds = comAutors != null ? comAutors.Select((CompetenceListAuthorityModel t) => t.DeviceID).Distinct() : new List<int>();
                // PermIDs are compared as text here, and DeleteDeviceCom converts them back with
                // PublicMethod.GetInt.
                empRightIds = employeeRights.Select((CompetenceListAuthorityRightModel t) => t.PermID.ToString()).Where((string t) => t!=null).Distinct();
                // Null PermChild1 values are dropped, but "0" values stay in the list until
                // DeleteCompetencePermChild1 filters them out.
                permStrIds = comAutors.Select((CompetenceListAuthorityModel t) => t.PermChild1).Where((string t) => t!=null).Distinct();
                
                //删除
                if (isDelete)
                {
                    // For a server-side batch delete, both lists shrink to the passed entity's
                    // single device and PermChild1. Only that device is then cleared and reloaded,
                    // instead of every device of the group.
                    if (operation == (int)DeviceCommandType.AddPerms && isDelete)//服务器批删除
                    {
                        deviceIds = new int[] { entity.DeviceID} ;//设备编号数组
                        permStrIds = new string[]{ entity.PermChild1 }; //权限组子表1权限组编号数组
                    }
                    //删除权限组,设备ID=》权限组ID集合
                    if (deviceIds != null && empRightIds != null)
                    {
                        // Delete tasks for the group's PermIDs are inserted before any
                        // SetCompetence task of the same call.
                        DeleteDeviceCom(deviceIds.ToList(), empRightIds.ToList());
                    }
                    if (permStrIds != null)
                    {
                        // PermChild1 deletions produce tasks only in the banking version;
                        // elsewhere this call queues nothing.
                        DeleteCompetencePermChild1(deviceIds.ToList(), permStrIds.ToList());
                    }

                    //增加下载权限
                    if (operation == (int)DeviceCommandType.AddPerms && deviceIds != null)
                    {
                        // Overload resolution picks SetDeviceCom(IEnumerable<int>), which
                        // re-queues each device's complete permission table, not just this group's
                        // rows, because it applies no right or group filter.
                        SetDeviceCom(deviceIds.ToList());
                    }
                }
                // This block runs with or without isDelete whenever the operation is not AddPerms.
                // Both set commands are limited to this group's ObjectID, and the null argument
                // means no EmployeeRightId filter.
                if (operation != (int)DeviceCommandType.AddPerms && deviceIds != null)
                {
                    SetDeviceCom(deviceIds.ToList(), null, new int[] { entity.ObjectID }.ToList());

                    // Banking-version only, like its delete counterpart; it sends the PermChild1
                    // field values of this group's rules.
                    SetCompetencePermChild1(deviceIds.ToList(), null, new int[] { entity.ObjectID }.ToList());
                }
            }
        }

        #region 设置公共人员权限和设备权限

        /// <summary>
        /// 设置公共人员权限
        /// </summary>
        /// <param name="deviceIds">设备ID列表</param>
        /// <param name="employeeRightId">公共人员权限组ID列表</param>
        public void SetEmpCom(List<int> deviceIds, List<int> employeeRightId)
        {
            // Each device id is handled on its own. An id with no DeviceList row, or with no
            // matching permission rows, is skipped without error.
            foreach (int deviceId in deviceIds)
            {
                // One task model per device is reused for all of its batches, so the batches share
                // a TaskSetTime and only TaskContents changes between inserts.
                DeviceTaskModel model = new DeviceTaskModel()
                {
                    TaskCommand = "SetEmpCompetence",
                    TaskName = "设置人员权限-公共",
                    ActionType = true,
                    TaskStatus = 0,
                    TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };

                // The DeviceList row supplies the serial number written into every task for this
                // device.
                DeviceListModel device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");
                if (device != null)
                {
                    // Rows are the people holding the given public rights on rules of this device,
                    // one row per person and PermID.
                    DataTable dataTable = this.FindCompetenceListAuthorityEmployeeDataTable(deviceId, employeeRightId.ToArray());
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // Removing the four extra Employee card columns keeps them out of the
                        // TabUserPermInfo payload. CardID, taken from the permission record's
                        // CardNo, remains the only card field sent; DuressPwd is not removed and
                        // is sent with the row.
                        dataTable.Columns.Remove("CardID1");
                        dataTable.Columns.Remove("CardID2");
                        dataTable.Columns.Remove("CardID3");
                        dataTable.Columns.Remove("CardID4");


                        // Rows are cut into batches of 50 by DataTableHelper.SplitDataTable, and
                        // each batch becomes its own task.
                        List<DataTable> tempDtList = DataTableHelper.SplitDataTable(dataTable, 50);

                        //分批发生命令,防止命令过大导致出错
                        for (int i = 0; i < tempDtList.Count; i++)
                        {
                            foreach (DataRow row in tempDtList[i].AsEnumerable())
                            {
                                // Card numbers are converted batch by batch just before
                                // serialising: the raw CardNo text goes through
                                // FunTools.GenerateCardID and the result replaces the cell in
                                // place.
                                row.SetField("CardID", FunTools.GenerateCardID(row["CardID"].ToString()));
                            }

                            model.DeviceID = deviceId;
                            model.DeviceSerialNumber = device.DeviceSerialNumber;
                            model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", tempDtList[i]);
                            // Boolean cells serialise as True/False text. Replacing those strings
                            // across the whole JSON turns an AntiPassEnable of True into 1 and
                            // False into 0.
                            model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                            // Each call adds one task row; the "taskid" argument names the
                            // identity column.
                            DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                        }

                    }
                }
            }
        }

        /// <summary>
        /// 设置公共人员权限
        /// </summary>
        /// <param name="groupIds">权限组ID组合字符串，逗号分隔</param>
        /// <param name="employeeRightId">公共权限组ID列表</param>
        public void SetEmpCom(string groupIds, List<int> employeeRightId)
        {
            // Unlike the device-list overload, the devices come from the query result. Only
            // devices that actually have rows for these groups and rights get tasks, and no
            // DeviceList lookup is needed.
            DeviceTaskModel model = new DeviceTaskModel()
            {
                TaskCommand = "SetEmpCompetence",
                TaskName = "设置人员权限-公共",
                ActionType = true,
                TaskStatus = 0,
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            // Each row already carries DeviceID and DeviceSerialNumber. GetPublicEmpComps limits
            // the rows to the given rights through a temp table and to the given groups through an
            // IN list.
            DataTable dataTable = this.GetPublicEmpComps(groupIds, employeeRightId);
            // All card numbers are converted once before grouping, so every device batch already
            // holds converted values.
            foreach (DataRow row in dataTable.Rows)
                row["CardID"] = FunTools.GenerateCardID(row["CardID"].ToString());

            // Select() takes an array of the table's rows, which are then grouped by the DeviceID
            // text to split the combined result per device.
            IEnumerable<IGrouping<string, DataRow>> items = dataTable.Select().ToList().GroupBy(x => x["DeviceID"].ToString());
            foreach (IGrouping<string, DataRow> group in items)
            {
                // A key that is not a number falls back to device 0 through
                // ConvertHelper.ToInt32's default.
                model.DeviceID = ConvertHelper.ToInt32(group.Key, 0);
                model.DeviceSerialNumber = group.First()["DeviceSerialNumber"].ToString();
                // Clone copies the schema without rows. Each device's rows are added through their
                // ItemArray values, because a DataRow that already belongs to one table cannot be
                // added to another.
                DataTable tempTable = dataTable.Clone();
                group.ToList().ForEach((DataRow x) => { tempTable.Rows.Add(x.ItemArray); });
                // The device columns only route the task row, so they are removed before the
                // payload is built.
                tempTable.Columns.Remove("DeviceID");
                tempTable.Columns.Remove("DeviceSerialNumber");
                // This path has no CardID1–4 or DuressPwd columns to strip, because
                // GetPublicEmpComps never selects them.
                List<DataTable> tempDtList = DataTableHelper.SplitDataTable(tempTable, 50);

                //分批发生命令,防止命令过大导致出错
                for (int i = 0; i < tempDtList.Count; i++)
                {
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", tempDtList[i]);
                    model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }

            }

        }

        /// <summary>
        /// 设置访客人员权限
        /// </summary>
        /// <param name="permId">权限组ID</param>
        /// <param name="groupId">权限组规则ID</param>
        public void SetMeetingEmpCom(int permId, int groupId, string empIds, string startTime, string endTime)
        {
            // Queues user-permission tasks for meeting attendees: each employee in empIds receives
            // PermID permId on every device of rule group groupId, valid from startTime to
            // endTime.
            DeviceTaskModel model = new DeviceTaskModel()
            {
                TaskCommand = "SetEmpCompetence",
                TaskName = "设置会议人员权限",
                ActionType = true,
                TaskStatus = 0,
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };


            // The attendees' Employee rows are cross-joined with the group's distinct devices, so
            // every attendee is paired with every device of the rule group. PermID is a literal {0}
            // for all rows.
            string sql = string.Format(@"select CardID,'0' UserState,'0' as Arming,@StartTime ValidTimes,@EndTime ValidPeriodEnd,'0' OpenDoorTime,
                            {0} PermID,Pwd as Passwd, EmpName as Name,'' ValidPeriodStart,AntiPassEnable,R.DeviceID,DeviceSerialNumber
                            from Employee e,(SELECT D.DeviceID,DeviceSerialNumber FROM CompetenceListAuthority as b
                            INNER JOIN DeviceList D ON D.DeviceID=b.DeviceID
							WHERE b.ObjectID={1} group by D.DeviceID,D.DeviceSerialNumber) R WHERE e.EmpID IN({2})"
                        ,permId,groupId,SafeIds(empIds));
            // empIds passes through SafeIds before it enters the IN list, and the time bounds
            // travel as parameters, with null turned into an empty string. The cross join gives
            // one row per attendee per device, so 3 attendees and 2 devices yield 6 rows.
            DataTable dataTable = DataBaseCom._db.ExecuteDataTable(sql, new { startTime = startTime ?? string.Empty, endTime = endTime ?? string.Empty });
            // Card numbers come straight from Employee.CardID here, not from a permission record,
            // and are converted the same way before grouping.
            foreach (DataRow row in dataTable.Rows)
                row["CardID"] = FunTools.GenerateCardID(row["CardID"].ToString());

            // From here the flow matches SetEmpCom(string, ...): rows are grouped by device,
            // copied into a cloned table, stripped of the device columns and queued in batches of
            // 50.
            IEnumerable<IGrouping<string, DataRow>> items = dataTable.Select().ToList().GroupBy(x => x["DeviceID"].ToString());
            foreach (IGrouping<string, DataRow> group in items)
            {
                model.DeviceID = ConvertHelper.ToInt32(group.Key, 0);
                model.DeviceSerialNumber = group.First()["DeviceSerialNumber"].ToString();
                DataTable tempTable = dataTable.Clone();
                group.ToList().ForEach((DataRow x) => { tempTable.Rows.Add(x.ItemArray); });
                tempTable.Columns.Remove("DeviceID");
                tempTable.Columns.Remove("DeviceSerialNumber");
                List<DataTable> tempDtList = DataTableHelper.SplitDataTable(tempTable, 50);

                //分批发生命令,防止命令过大导致出错
                for (int i = 0; i < tempDtList.Count; i++)
                {
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabUserPermInfo", tempDtList[i]);
                    model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }

            }
        }

        /// <summary>
        /// 删除公共人员权限
        /// </summary>
        /// <param name="deviceIds">设备ID列表</param>
        /// <param name="empCompIds">公共人员权限ID字符串，格式如1,2</param>
        public void DeleteEmpCom(List<int> deviceIds, string empCompIds)
        {
            // SafeIds keeps only the integer tokens of the id string. The CardNo values of the
            // matching permission records identify the users to delete, and if none match, no task
            // is queued for any device.
            List<string> cardIds = CompetenceListAuthorityEmployeeDal.Instance.GetAll(" and id in (" + SafeIds(empCompIds) + ")").Select(t => t.CardNo).ToList();
            if (cardIds != null && cardIds.Count() > 0)
            {
                // Any exception from a lookup or insert is rethrown wrapped, with the original as
                // inner exception. Tasks already inserted for earlier devices remain.
                try
                {
                    foreach (var deviceId in deviceIds)
                    {
                        DeviceTaskModel model = new DeviceTaskModel()
                        {
                            TaskCommand = "DelUserInfo",
                            TaskName = "删除人员权限-公共",
                            ActionType = true,
                            TaskStatus = 0,
                            TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        };

                        // Only devices with a DeviceList row get a DelUserInfo task.
                        DeviceListModel device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");
                        if (device != null)
                        {
                            // Card numbers go through the same FunTools.GenerateCardID conversion
                            // that SetEmpCom applies before sending users. The lazy Select runs
                            // again for the count check and for ToArray.
                            IEnumerable<string> myreaderIds = cardIds.Select(t => FunTools.GenerateCardID(t));
                            if (myreaderIds != null && myreaderIds.Count() > 0)
                            {
                                model.DeviceID = deviceId;
                                model.DeviceSerialNumber = device.DeviceSerialNumber;
                                // The converted ids are joined with commas and serialised with
                                // ObjToJson, then placed as the DelUserInfo value inside the
                                // TabCommand array.
                                model.TaskContents = "{\"TabCommand\":[{\"DelUserInfo\":" + myreaderIds.ToArray().ConvertString(",").ObjToJson() + "}]}";
                                DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                            }
                        }
                    }
                }
                catch (Exception err) { throw new Exception("Delete()执行出现错误,参数:", err); }

            }
        }

        /// <summary>
        /// 设置权限组
        /// </summary>
        /// <param name="deviceIds">设备ID列表</param>
        /// <param name="employeeRightIds">权限组ID列表</param>
        public void SetDeviceCom(List<int> deviceIds, int[] employeeRightIds, List<int> groupIds)
        {
            // For each device, selects its rule rows, narrowed by the optional right and group
            // filters, and queues them as SetCompetence batches of 60 rows. Devices without a
            // DeviceList row or without rows get nothing.
            foreach (int deviceId in deviceIds)
            {
                DeviceTaskModel model = new DeviceTaskModel()
                {
                    TaskCommand = "SetCompetence",
                    TaskName = "设置权限组-公共",
                    ActionType = true,
                    TaskStatus = 0,
                    TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };

                DeviceListModel device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");
                if (device != null)
                {
                    // The table returned for a single device has no device columns, so it is
                    // serialised without removing any.
                    DataTable dataTable = this.FindCompetenceListAuthorityDataTable(deviceId, employeeRightIds, groupIds);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        List<DataTable> tempDtList = DataTableHelper.SplitDataTable(dataTable, 60);

                        //分批发生命令,防止命令过大导致出错
                        for (int i = 0; i < tempDtList.Count; i++)
                        {
                            model.DeviceID = deviceId;
                            model.DeviceSerialNumber = device.DeviceSerialNumber;
                            model.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", tempDtList[i]);
                            model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                            DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                        }

                    }
                }
            }
        }

        /// <summary>
        /// 设置访客公共权限组到设备
        /// </summary>
        /// <param name="groupDId">公共权限组Id</param>
        public void SetVisitorDeviceCom(int groupDId)
        {
            // Queues the visitor public permission set: rule rows linked to public group groupDId
            // through Visitor_PublicPermDevPermRelation, with that group id sent as the PermID.
            DeviceTaskModel model = new DeviceTaskModel()
            {
                TaskCommand = "SetCompetence",
                TaskName = "设置访客权限组-公共",
                ActionType = true,
                TaskStatus = 0,
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            // The select lists the device id and serial number twice, once first and once last.
            // The second copies are the columns later removed as DeviceID1 and
            // DeviceSerialNumber1, so all four removals must stay in step with this select list.
            string sql = string.Format(@"select D.DeviceId,D.DeviceSerialNumber,r.CompetenceGroupDId PermID,DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,
                            a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl,
							D.DeviceID,D.DeviceSerialNumber
                            from Visitor_PublicPermDevPermRelation as r 
                            inner join CompetenceListAuthority as a on r.CompetenceListAuthorityGroupId=a.ObjectID
                            inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo
                            INNER JOIN DeviceList D ON D.DeviceID=a.DeviceID
							WHERE R.CompetenceGroupDId={0}
							ORDER BY r.CompetenceGroupDId,ReaderID,a.CreateDate ASC"
                        , groupDId);
            DataTable dataTable = DataBaseCom._db.ExecuteDataTable(sql);

            // Copying the rows into an array gives a fixed set to group, separate from the table's
            // row collection.
            DataRow[] tempRows=new DataRow[dataTable.Rows.Count];
            dataTable.Rows.CopyTo(tempRows,0);

            // Grouping keeps the ORDER BY sequence inside each device group, so each device
            // receives its rows in reader and creation order.
            IEnumerable<IGrouping<string, DataRow>> items = tempRows.GroupBy(x => x["DeviceId"].ToString());
            foreach (IGrouping<string, DataRow> group in items)
            {
                int deviceId = ConvertHelper.ToInt32(group.Key, 0);
                string devSN = group.First()["DeviceSerialNumber"].ToString();
                // Each device gets a cloned, empty table filled from its own rows' values.
                DataTable tempTableSource = dataTable.Clone();
                DataRow[] rowTempArray = group.ToArray();//转换成数组！！防止在遍历的时候修改IEnumerable<>对象
                foreach (DataRow row in rowTempArray)
                {
                    tempTableSource.Rows.Add(row.ItemArray);                    
                }
                // After these four removals the payload holds PermID, ReaderID and the rule
                // fields, the same column layout the other SetCompetence paths send.
                tempTableSource.Columns.Remove("DeviceId");
                tempTableSource.Columns.Remove("DeviceSerialNumber");
                tempTableSource.Columns.Remove("DeviceID1");
                tempTableSource.Columns.Remove("DeviceSerialNumber1");
                // Batches of 60 rows, one task each, with the device id and serial number repeated
                // on every task.
                List<DataTable> tempDtList = DataTableHelper.SplitDataTable(tempTableSource, 60);

                //分批发生命令,防止命令过大导致出错
                for (int i = 0; i < tempDtList.Count; i++)
                {
                    model.DeviceID = deviceId;
                    model.DeviceSerialNumber = devSN;
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", tempDtList[i]);
                    model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }

            }
        }

        /// <summary>
        /// 设置权限组
        /// </summary>
        /// <param name="groupId">权限组ID</param>
        /// <param name="permId">公共访客权限组ID</param>
        public void SetMeetingDeviceCom(int groupId, int permId)
        {
            // Same flow as SetVisitorDeviceCom but for one rule group. Every rule row of groupId
            // is sent with permId as its PermID, and no rights row is involved.
            DeviceTaskModel model = new DeviceTaskModel()
            {
                TaskCommand = "SetCompetence",
                TaskName = "设置会议室权限组",
                ActionType = true,
                TaskStatus = 0,
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            // Argument order matters: {0} is permId, the PermID literal, and {1} is groupId, the
            // ObjectID filter, which is the reverse of the parameter order.
            string sql = string.Format(@"select D.DeviceId,D.DeviceSerialNumber,{0} PermID,DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,
                            a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl,
							D.DeviceID,D.DeviceSerialNumber
                            from CompetenceListAuthority as a
                            inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo
                            INNER JOIN DeviceList D ON D.DeviceID=a.DeviceID
							WHERE a.ObjectID={1}
							ORDER BY ReaderID,a.CreateDate ASC", permId, groupId);
            DataTable dataTable = DataBaseCom._db.ExecuteDataTable(sql);

            DataRow[] tempRows = new DataRow[dataTable.Rows.Count];
            dataTable.Rows.CopyTo(tempRows, 0);

            IEnumerable<IGrouping<string, DataRow>> items = tempRows.GroupBy(x => x["DeviceId"].ToString());
            foreach (IGrouping<string, DataRow> group in items)
            {
                // A non-numeric device key falls back to 0.
                int deviceId = ConvertHelper.ToInt32(group.Key, 0);
                string devSN = group.First()["DeviceSerialNumber"].ToString();
                DataTable tempTableSource = dataTable.Clone();
                DataRow[] rowTempArray = group.ToArray();//转换成数组！！防止在遍历的时候修改IEnumerable<>对象
                foreach (DataRow row in rowTempArray)
                {
                    tempTableSource.Rows.Add(row.ItemArray);
                }
                // The same duplicated device columns as in SetVisitorDeviceCom are removed here.
                tempTableSource.Columns.Remove("DeviceId");
                tempTableSource.Columns.Remove("DeviceSerialNumber");
                tempTableSource.Columns.Remove("DeviceID1");
                tempTableSource.Columns.Remove("DeviceSerialNumber1");
                List<DataTable> tempDtList = DataTableHelper.SplitDataTable(tempTableSource, 60);

                //分批发生命令,防止命令过大导致出错
                for (int i = 0; i < tempDtList.Count; i++)
                {
                    model.DeviceID = deviceId;
                    model.DeviceSerialNumber = devSN;
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", tempDtList[i]);
                    model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }

            }
        }

        /// <summary>
        /// 设置权限组
        /// </summary>
        /// <param name="employeeRightIds">权限组ID列表,可为null</param>
        /// <param name="groupIds">权限组ID列表,可为null</param>
        public void SetDeviceCom(string employeeRightIds, string groupIds)
        {
            // Queues SetCompetence tasks for every device reached by the filtered rule rows, in
            // pages of 60 rows per task.
            DeviceTaskModel model = new DeviceTaskModel()
            {
                TaskCommand = "SetCompetence",
                TaskName = "设置权限组-公共",
                ActionType = true,
                TaskStatus = 0,
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            // This overload of FindCompetenceListAuthorityDataTable returns DeviceID and
            // DeviceSerialNumber on each row, and those columns drive the grouping. With both
            // filters empty it returns every rule row that has a rights row, so every such device
            // is reloaded.
            IEnumerable<IGrouping<string, DataRow>> dataTables = this.FindCompetenceListAuthorityDataTable(employeeRightIds, groupIds).Select().ToList().GroupBy(x => x["DeviceID"].ToString());
            foreach (IGrouping<string, DataRow> table in dataTables)
            {
                model.DeviceID = ConvertHelper.ToInt32(table.Key, 0);
                model.DeviceSerialNumber = table.First()["DeviceSerialNumber"].ToString();
                int pageSize = 60;//每次取的数量
                int count = table.Count();

                //分批发生命令,防止命令过大导致出错
                for (int i = 0, page = count / pageSize + 1; i < page; i++)
                {
                    // page is count/60 + 1, one pass too many when count is a multiple of 60. This
                    // break stops that extra pass, since CopyToDataTable throws on an empty
                    // sequence. For example, 120 rows give page 3: rows 0–59, rows 60–119, then
                    // the break at i = 2; 130 rows give a last page of 10.
                    if (i * pageSize == count) break;
                    // Skip/Take on the group's row list picks the page. CopyToDataTable builds a
                    // new table with the source schema, including the device columns that are
                    // removed next.
                    DataTable tempDatatable = table.ToList().Skip(i * pageSize).Take(pageSize).CopyToDataTable();
                    tempDatatable.Columns.Remove("DeviceID");
                    tempDatatable.Columns.Remove("DeviceSerialNumber");
                    model.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", tempDatatable);
                    model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
            }
        }

        /// <summary>
        /// 设置权限组
        /// </summary>
        /// <param name="deviceIds">设备ID列表</param>
        public void SetDeviceCom(IEnumerable<int> deviceIds)
        {
            // Reloads the complete permission table of each listed device, with no right or group
            // filter, in batches of 100 rows. Any exception is rethrown wrapped, and tasks already
            // inserted for earlier devices remain.
            try
            {
                foreach (int deviceId in deviceIds)
                {
                    DeviceTaskModel model = new DeviceTaskModel()
                    {
                        TaskCommand = "SetCompetence",
                        TaskName = "设置权限组-公共",
                        ActionType = true,
                        TaskStatus = 0,
                        TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };

                    DeviceListModel device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");
                    if (device != null)
                    {
                        // Null filters mean every rule row of this device that has a rights row
                        // and a matching door.
                        DataTable dataTable = this.FindCompetenceListAuthorityDataTable(deviceId, null, null);
                        if (dataTable != null && dataTable.Rows.Count > 0)
                        {
                            List<DataTable> tempDtList = DataTableHelper.SplitDataTable(dataTable, 100);

                            //分批发生命令,防止命令过大导致出错
                            for (int i = 0; i < tempDtList.Count; i++)
                            {
                                model.DeviceID = deviceId;
                                model.DeviceSerialNumber = device.DeviceSerialNumber;
                                model.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", tempDtList[i]);
                                model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                                DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                            }

                        }
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception("Execute()执行出现错误,参数:", err);
            }

        }

        /// <summary>
        /// 删除权限组在设备上执行的计划任务
        /// </summary>
        /// <param name="employeeRightIds">权限组ID列表</param>
        /// <param name="groupIds">授权规则ID列表</param>
        public void DeleteDeviceCom(string employeeRightIds, string groupIds)
        {
            // Mirrors SetDeviceCom(string, string) with the DelPermission command. The same rows
            // and 60-row pages are produced, but each page is sent as full permission rows wrapped
            // in DelTabData rather than as bare ids.
            DeviceTaskModel model = new DeviceTaskModel()
            {
                TaskCommand = "DelPermission",
                TaskName = "删除权限组信息-公共",
                ActionType = true,
                TaskStatus = 0,
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            IEnumerable<IGrouping<string, DataRow>> dataTables = this.FindCompetenceListAuthorityDataTable(employeeRightIds, groupIds).Select().ToList().GroupBy(x => x["DeviceID"].ToString());
            foreach (IGrouping<string, DataRow> table in dataTables)
            {
                model.DeviceID = ConvertHelper.ToInt32(table.Key, 0);
                model.DeviceSerialNumber = table.First()["DeviceSerialNumber"].ToString();
                int pageSize = 60;//每次取的数量
                int count = table.Count();

                //分批发生命令,防止命令过大导致出错
                for (int i = 0, page = count / pageSize + 1; i < page; i++)
                {
                    // Same guard as the set variant, against an empty final page when the row
                    // count is a multiple of 60.
                    if (i * pageSize == count) break;
                    DataTable tempDatatable = table.ToList().Skip(i * pageSize).Take(pageSize).CopyToDataTable();
                    tempDatatable.Columns.Remove("DeviceID");
                    tempDatatable.Columns.Remove("DeviceSerialNumber");
                    string cb = JSONhelper.DataTableToNameJson("TabPermission", tempDatatable);
                    // The wrapper yields {"DelTabData":[...]} around the page's TabPermission
                    // JSON, and the boolean replacement runs on the wrapped text.
                    model.TaskContents = "{\"DelTabData\":[" + cb + "]}";
                    model.TaskContents = model.TaskContents.Replace(Boolean.TrueString, "1").Replace(Boolean.FalseString, "0");
                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                }
            }

        }

        /// <summary>
        /// 删除权限组
        /// </summary>
        /// <param name="deviceIds">设备ID集合</param>
        /// <param name="permIds">权限组编号数组</param>
        public void DeleteDeviceCom(IEnumerable<int> deviceIds, IEnumerable<string> permIds)
        {
            // Nothing is queued when permIds is null or empty. Once permIds has items, deviceIds
            // is enumerated and must not be null.
            if (permIds != null && permIds.Count() > 0)
            {
                try
                {
                    foreach (var deviceId in deviceIds)
                    {
                        DeviceTaskModel model = new DeviceTaskModel()
                        {
                            TaskCommand = "DelPermission",
                            TaskName = "删除权限组信息-公共",
                            ActionType = true,
                            TaskStatus = 0,
                            TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        };

                        // Devices without a DeviceList row are skipped.
                        DeviceListModel device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");
                        if (device != null)
                        {
                            // Each id's text is converted with PublicMethod.GetInt. The projection
                            // is lazy, so it is rebuilt for every device and every enumeration.
                            IEnumerable<int> myreaderIds = permIds.Select(t => PublicMethod.GetInt(t));
                            if (myreaderIds != null && myreaderIds.Count() > 0)
                            {
                                model.DeviceID = deviceId;
                                model.DeviceSerialNumber = device.DeviceSerialNumber;
                                // The converted ids are joined with commas, serialised with
                                // ObjToJson and placed as the DelPermission value inside the
                                // TabCommand array.
                                model.TaskContents = "{\"TabCommand\":[{\"DelPermission\":" + myreaderIds.ToArray().ConvertString(",").ObjToJson() + "}]}";
                                DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                            }
                        }
                    }
                }
                catch (Exception err) { throw new Exception("Delete()执行出现错误,参数:", err); }

            }
        }

        /// <summary>
        /// 删除权限组2
        /// </summary>
        /// <param name="deviceIds">设备ID集合</param>
        public void DeleteCompetencePermChild1(IEnumerable<int> deviceIds, IEnumerable<string> permIds)
        {


            //只有银行版才有此权限
            bool isBankVersion = ConfigHelper.IsBankingVersion();

            // ConfigHelper.IsBankingVersion() is read once per call. Outside that version, or with
            // no ids, the method returns without queuing anything.
            if (permIds != null && permIds.Count() > 0 && isBankVersion)
            {
                try
                {
                    foreach (var deviceId in deviceIds)
                    {
                        DeviceTaskModel model = new DeviceTaskModel()
                        {
                            TaskCommand = "DelPermission",
                            TaskName = "删除权限组信息-权限组子表1-公共",
                            ActionType = true,
                            TaskStatus = 0,
                            TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        };

                        // Only devices with a DeviceList row are considered.
                        DeviceListModel device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");
                        if (device != null)
                        {
                            // The id list is rebuilt per device, dropping "0" and empty values:
                            // {"0", "15", ""} leaves only "15". A device whose list ends up empty
                            // gets no task, and the ids are sent as text without integer
                            // conversion.
                            List<string> myreaderIds = new List<string>();
                            foreach (var permId in permIds)
                            {
                                //过滤掉值为零的项
                                if (permId != "0" && !string.IsNullOrEmpty(permId))
                                {
                                    myreaderIds.Add(permId);
                                }
                            }
                            if (myreaderIds != null && myreaderIds.Count() > 0)
                            {
                                model.DeviceID = deviceId;
                                model.DeviceSerialNumber = device.DeviceSerialNumber;
                                model.TaskContents = "{\"TabCommand\":[{\"DelPermission\":" + myreaderIds.ToArray().ConvertString(",").ObjToJson() + "}]}";
                                DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                            }
                        }
                    }
                }
                catch (Exception err) { throw new Exception("Delete()执行出现错误,参数:", err); }

            }
        }

        /// <summary>
        /// 设置权限子表1
        /// </summary>
        public void SetCompetencePermChild1(List<int> deviceIds, int[] employeeRightIds, List<int> groupIds)
        {
            // Banking-version only. It sends each rule's off-duty group method and offline-open
            // flag to the device as field/value entries keyed by the rule's PermChild1 id, in
            // batches of 100 rows per task.
            try
            {
                bool isBankVersion = ConfigHelper.IsBankingVersion();

                if (isBankVersion)
                {
                    foreach (int deviceId in deviceIds)
                    {
                        DeviceTaskModel model = new DeviceTaskModel()
                        {
                            TaskCommand = "SetCompetencePermChild1",
                            TaskName = "设置权限组-权限组子表1-公共",
                            ActionType = true,
                            TaskStatus = 0,
                            TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        };

                        DeviceListModel device = DeviceListDal.Instance.Get(deviceId.ToString(), "deviceid");
                        if (device != null)
                        {
                            // Rows come from FindCompetenceListAuthorityPermChild1DataTable, which
                            // already excludes rules whose PermChild1 is null, empty or "0".
                            DataTable dataTable = this.FindCompetenceListAuthorityPermChild1DataTable(deviceId, employeeRightIds, groupIds);
                            if (dataTable != null && dataTable.Rows.Count > 0)
                            {

                                // The device fields are set once per device, since the same model
                                // serves every batch.
                                model.DeviceID = deviceId;
                                model.DeviceSerialNumber = device.DeviceSerialNumber;



                                List<DataTable> tempDtList = DataTableHelper.SplitDataTable(dataTable, 100);

                                //分批发生命令,防止命令过大导致出错
                                for (int i = 0; i < tempDtList.Count; i++)
                                {
                                    // Each row becomes one entry per column other than PermChild1.
                                    // A row with PermChild1 "15", GroupMethodOffDuty 2 and
                                    // OfflineOpenModeEnable true yields
                                    // {PermID:"15",FieldName:"GroupMethodOffDuty",FieldValue:2}
                                    // and
                                    // {PermID:"15",FieldName:"OfflineOpenModeEnable",FieldValue:true}.
                                    var ary = new List<Object>();
                                    foreach (DataRow r in tempDtList[i].Rows)
                                    {
                                        var v1 = ConvertHelper.ToString(r["PermChild1"], "", CharOption.None);
                                        // The column list is read from the full table, which has
                                        // the same columns as every batch, and the name comparison
                                        // ignores case.
                                        foreach (DataColumn c in dataTable.Columns)
                                        {
                                            if (c.ColumnName.ToLower() != "PermChild1".ToLower())
                                            {
                                                ary.Add(new { PermID = v1, FieldName = c.ColumnName, FieldValue = r[c.ColumnName] });
                                            }
                                        }
                                    }

                                    // The entries are serialised with ToJson under TabPermChild,
                                    // and no True/False replacement is applied to this payload.
                                    model.TaskContents = "{\"TabPermChild\":" + ary.ToJson() + "}";
                                    DeviceTaskDal.Instance.InsertIdentityBy(model, "taskid");
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception err)
            {
                // The rethrown exception's message includes the device id list as JSON.
                throw new Exception("ExecuteBy()执行出现错误,参数:" + deviceIds.ObjToJson(), err);
            }
        }

        #endregion

        /// <summary>
        /// 获取公共人员权限信息
        /// </summary>
        /// <param name="groupIds">权限组ID列表</param>
        /// <param name="empRightIds">公共人员权限ID列表</param>
        public DataTable GetPublicEmpComps(string groupIds, List<int> empRightIds)
        {
            // Returns one row per permission record, PermID and device. The inner query links
            // rights in the given groups, narrowed to the rights listed in #TEMP, to their rule
            // rows' devices, and its GROUP BY collapses door-level duplicates; groupIds passes
            // through SafeIds.
            string sql = string.Format(@"select e.CardNo as CardID,UserState,ISNULL(Arming,0) as Arming,ValidTimes,ValidPeriodEnd,OpenDoorTime,r.PermID,Employee.Pwd as Passwd,
                            Employee.EmpName as Name,ValidPeriodStart,Employee.AntiPassEnable,r.DeviceID,r.DeviceSerialNumber
                           from CompetenceListAuthorityEmployee as e
                           inner join Employee on e.EmployeeId=Employee.EmpID
                           inner join (select a.EmployeeRightId,a.PermID,D.DeviceID,D.DeviceSerialNumber from CompetenceListAuthorityRight as a 
                            inner join CompetenceListAuthority as b on a.CompetenceListAuthorityGroupId=b.ObjectID
                            INNER JOIN DeviceList D ON D.DeviceID=b.DeviceID
                            INNER JOIN #TEMP T ON T.EmpRightId=a.EmployeeRightId
                            where a.CompetenceListAuthorityGroupId IN ({0})
                            group by EmployeeRightId,PermID,D.DeviceID,D.DeviceSerialNumber) as r on e.id=r.EmployeeRightId order by r.PermID asc"
                                            , SafeIds(groupIds));
            DataTable reDt;

            // #TEMP is a SQL Server local temporary table, visible only to the session that
            // created it. Creating it, filling it and running the query must therefore all use the
            // single connection opened below.
            string sqlCreateTemp = "CREATE TABLE #TEMP(EmpRightId int not null);";
            SqlServerDatabase dbHelper = (SqlServerDatabase)DataBaseCom._db;
            using (var cn = dbHelper.GetConnection())
            {
                cn.Open();
                //创建临时表
                dbHelper.ExecuteNonQuery(sqlCreateTemp, cn);

                // One INSERT per right id. The ids are ints, so only digits enter the statement
                // text, and an empty list leaves #TEMP empty so the inner join returns no rows.
                foreach (int empId in empRightIds)
                {
                    string sqlInsert = string.Format("INSERT INTO #TEMP VALUES({0})", empId);
                    dbHelper.ExecuteNonQuery(sqlInsert, cn);
                }

                // The select runs on the same open connection so that it can see #TEMP.
                reDt = dbHelper.ExecuteDataTable(cn, sql, new object());
            }


            return reDt;
        }

        /// <summary>
        /// 获取公共人员权限信息
        /// </summary>
        /// <param name="deviceid">设备ID</param>
        /// <param name="ids">权限组ID数组</param>
        public DataTable FindCompetenceListAuthorityEmployeeDataTable(int deviceid, int[] ids)
        {
            // The ids are ints, so the joined list holds only digits and commas: {1, 2} gives
            // "1,2".
            string strIds = string.Join<int>(",", ids);//1,2222

            // CardID CardNo
            string sql = "select e.CardNo as CardID,UserState,ISNULL(Arming,0) as Arming,ValidTimes,ValidPeriodEnd,OpenDoorTime,r.PermID,Employee.Pwd as Passwd,Employee.DuressPwd,\r\n" +
                        "Employee.EmpName as Name,Employee.CardID CardID1,Employee.CardID2,Employee.CardID3,Employee.CardID4,ValidPeriodStart,Employee.AntiPassEnable\r\n" +
                           "from CompetenceListAuthorityEmployee as e\r\n" +
                           "inner join Employee on e.EmployeeId=Employee.EmpID\r\n" +
                           "inner join (select a.EmployeeRightId,a.PermID from CompetenceListAuthorityRight as a \r\n" +
                             "inner join CompetenceListAuthority as b on a.CompetenceListAuthorityGroupId=b.ObjectID\r\n" +
                              "where b.DeviceID=@DeviceId and a.EmployeeRightId in (" + strIds.ToString() + ") group by  EmployeeRightId,PermID) as r on e.id=r.EmployeeRightId order by r.PermID asc";

            // The subquery's GROUP BY on EmployeeRightId and PermID keeps one row per person and
            // permission, even when the rule group has several doors on this device.
            return DataBaseCom._db.ExecuteDataTable(sql, new { deviceid = deviceid });
        }

        /// <summary>
        /// 获取公共人员权限信息
        /// </summary>
        /// <param name="deviceid">设备ID</param>
        /// <param name="empIds">人员ID,字符串</param>
        public DataTable FindCompetenceListAuthorityEmployeeDataTable(int deviceid, string empIds)
        {
            // A null or empty empIds leaves whereStr empty, returning every person with a right on
            // this device. Otherwise the ids pass through SafeIds into an EmpID filter.
            string whereStr = string.Empty;
            if (!string.IsNullOrEmpty(empIds))
            {
                whereStr = string.Format(@"WHERE Employee.EmpID IN({0})", SafeIds(empIds));
            }

            // CardID CardNo
            string sql = string.Format(@"select e.CardNo as CardID,UserState,ISNULL(Arming,0) as Arming,ValidTimes,ValidPeriodEnd,OpenDoorTime,r.PermID,Employee.Pwd as Passwd,Employee.DuressPwd,
Employee.EmpName as Name,Employee.CardID CardID1,Employee.CardID2,Employee.CardID3,Employee.CardID4,ValidPeriodStart,Employee.AntiPassEnable
                           from CompetenceListAuthorityEmployee as e
                           inner join Employee on e.EmployeeId=Employee.EmpID
                           inner join (select a.EmployeeRightId,a.PermID from CompetenceListAuthorityRight as a 
                             inner join CompetenceListAuthority as b on a.CompetenceListAuthorityGroupId=b.ObjectID 
where b.DeviceID=@DeviceID group by EmployeeRightId,PermID) as r on r.EmployeeRightId=e.Id 
{0} order by r.PermID asc", whereStr);

            // Returns the same columns as the int[] overload, including CardID1–4 and DuressPwd.
            return DataBaseCom._db.ExecuteDataTable(sql, new { deviceid = deviceid });
        }

        /// <summary>
        /// 获取权限组信息
        /// </summary>
        /// <param name="employeeRightIds">权限组ID列表,允许为null</param>
        /// <param name="gruopIds">授权规则ID列表，允许为null</param>
        public DataTable FindCompetenceListAuthorityDataTable(string employeeRightIds, string gruopIds)
        {
            // There is no WHERE keyword: each optional filter is appended with AND to the ON
            // clause of the last inner join, which drops the same rows a WHERE would. With both
            // filters empty, every rule row that has a rights row and a matching door is returned.
            string sql = "select r.PermID,DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,\r\n" +
                            "Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,\r\n" +
                            "Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,\r\n" +
                            "a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl,\r\n" +
							"D.DeviceID,D.DeviceSerialNumber\r\n" +
                            "from CompetenceListAuthorityRight as r \r\n" +
                            "inner join CompetenceListAuthority as a on r.CompetenceListAuthorityGroupId=a.ObjectID\r\n" +
                            "inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo\r\n" +
                            "INNER JOIN DeviceList D ON D.DeviceID=a.DeviceID";

            
            // Both filters pass through SafeIds, so only integer tokens reach the IN lists.
            if (!string.IsNullOrEmpty(employeeRightIds))
            {
                sql += "  AND r.EmployeeRightId IN(" + SafeIds(employeeRightIds) + ")";
            }
            if (!string.IsNullOrEmpty(gruopIds))
            {
                sql += "  AND a.ObjectID IN(" + SafeIds(gruopIds) + ")";
            }

            // Rows are ordered by permission, then reader (the door number), then rule creation
            // time, and they reach the devices in that order.
            sql += " ORDER BY r.permID,ReaderID,a.CreateDate ASC";

            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 获取权限组信息
        /// </summary>
        /// <param name="gruopIds">授权规则ID列表，在此列表里的都是公共权限组</param>
        public DataTable FindCompetenceListAuthorityDataTable_Visitor(string gruopIds)
        {
            // PermID here is the visitor public group id CompetenceGroupDId, so a rule row appears
            // once for each public group that references its rule group.
            string sql = @"select r.CompetenceGroupDId PermID,DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,
                            a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl,
                            D.DeviceId,D.DeviceSerialNumber
                            from Visitor_PublicPermDevPermRelation as r 
                            inner join CompetenceListAuthority as a on r.CompetenceListAuthorityGroupId=a.ObjectID
                            inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo
                            INNER JOIN DeviceList D ON D.DeviceID=a.DeviceID";

            // An empty filter returns the rows of every visitor relation.
            if (!string.IsNullOrEmpty(gruopIds))
            {
                sql += string.Format(" WHERE R.CompetenceListAuthorityGroupId IN ({0})",SafeIds(gruopIds));
            }

            sql += " ORDER BY r.CompetenceGroupDId,ReaderID,a.CreateDate ASC";

            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 获取权限组信息
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="employeeRightIds">权限组ID列表,允许为空</param>
        /// <param name="gruopIds">授权规则ID列表，允许为空</param>
        public DataTable FindCompetenceListAuthorityDataTable(int deviceId, int[] employeeRightIds, List<int> gruopIds)
        {
            // Rows are limited to one device through @DeviceID and carry no device columns, which
            // is why callers serialise them without removing any.
            string sql = "select r.PermID,DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,\r\n" +
                            "Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,\r\n" +
                            "Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,\r\n" +
                            "a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl\r\n" +
                            "from CompetenceListAuthorityRight as r \r\n" +
                            "inner join CompetenceListAuthority as a on r.CompetenceListAuthorityGroupId=a.ObjectID\r\n" +
                            "inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo\r\n" +
                            "where a.DeviceID=@DeviceID";
            // A null array means no filter; the int values are joined through ConvertString.
            if (employeeRightIds != null)
            {
                sql = sql + "  AND r.EmployeeRightId IN(" + employeeRightIds.ConvertString(",") + ")";
            }
            if (gruopIds != null)
            {
                sql = sql + "  AND a.ObjectID IN(" + string.Join<int>(",", gruopIds) + ")";
            }

            sql = sql + " ORDER BY r.permID,ReaderID,a.CreateDate ASC";

            return DataBaseCom._db.ExecuteDataTable(sql, new { deviceid = deviceId });
        }

        /// <summary>
        /// 获取公共权限组信息，用来计算变化权限
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="empComps">公共权限组列表</param>
        public DataTable FindCompetenceListAuthorityDataTable(int deviceId, List<CompetenceListAuthorityEmployeeModel> empComps)
        {
            // #Temp holds the Id of each passed permission record, so the join restricts the rule
            // rows to those rights. As in GetPublicEmpComps, everything runs on one connection
            // because the temp table belongs to that session.
            string sqlCreateTemp = "CREATE TABLE #Temp(EmpCompId INT);";
            string sql = string.Format(@"select r.PermID,DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl
                            from CompetenceListAuthorityRight as r 
                            inner join CompetenceListAuthority as a on r.CompetenceListAuthorityGroupId=a.ObjectID
                            inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo
                            INNER JOIN #Temp T ON T.EmpCompId=R.EmployeeRightId
                            where a.DeviceID={0}", deviceId);

            DataTable reDt;
            SqlServerDatabase dbHelper = (SqlServerDatabase)DataBaseCom._db;
            using (var cn = dbHelper.GetConnection())
            {
                cn.Open();
                //创建临时表
                dbHelper.ExecuteNonQuery(sqlCreateTemp, cn);

                foreach (var empComp in empComps)
                {
                    // One INSERT per record, using its integer Id; an empty list yields an empty
                    // result.
                    string sqlInsert = string.Format("INSERT INTO #Temp VALUES({0});", empComp.Id);
                    dbHelper.ExecuteNonQuery(sqlInsert, cn);
                }

                reDt = dbHelper.ExecuteDataTable(cn, sql, null);
            }
            return reDt;
        }

        /// <summary>
        /// 根据权限id（key）查询数据
        /// </summary>
        /// <returns>DataTable数据集</returns>
        public DataTable FindCompetenceListAuthorityPermChild1DataTable(int deviceID,int[] employeeRightIds = null, List<int> gruopIds = null)
        {
            // Only rules with a real PermChild1 are returned: a null value becomes 0 through
            // ISNULL and is excluded by the '0' tests, and empty text is excluded separately.
            string sql = "select a.PermChild1,a.GroupMethodOffDuty,a.OfflineOpenModeEnable from CompetenceListAuthority as a\r\n"+
                        "inner join CompetenceListAuthorityRight as r on r.CompetenceListAuthorityGroupId = a.ObjectID\r\n"+
                        "inner join DoorList on a.DeviceID = DoorList.DeviceID and a.ValidDoorNo = DoorList.DoorNo\r\n"+
                        "where ISNULL(a.PermChild1,0)!='0' AND ISNULL(a.PermChild1,0)<>'0' AND a.PermChild1<>'' AND a.DeviceID = @DeviceID";
            if (employeeRightIds != null)
            {
                sql = sql + "  AND r.EmployeeRightId in(" + employeeRightIds.ConvertString(",") + ")";
            }
            if (gruopIds != null)
            {
                sql = sql + "  AND a.ObjectID IN(" + string.Join<int>(",", gruopIds) + ")";
            }

            // Ordering by PermChild1 keeps rows with the same child id next to each other across
            // batches.
            sql = sql + " ORDER BY a.PermChild1, a.CreateDate ASC";


            return DataBaseCom._db.ExecuteDataTable(sql, new { deviceID = deviceID });
        }

        /// <summary>
        /// 添加权限组到权限组规则
        /// </summary>
        /// <param name="model">权限组对象</param>
        /// <param name="deviceWithDoorNo">设备和门编号列表,如：2-1,3-2 前面是设备编号，后面是门号，中间用“-”分割,门之间用","分开</param>
        public void Add(CompetenceListAuthorityModel model, string deviceWithDoorNo)
        {
            try
            {
                // Each "device-door" pair becomes one rule row that copies the shared settings
                // from model. Pairs that do not split into exactly two parts, such as "5", "5-" or
                // "5-1-2", are skipped without error.
                List<CompetenceListAuthorityModel> models = new List<CompetenceListAuthorityModel>();
                string[] comNumbers1 = deviceWithDoorNo.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string item in comNumbers1)
                {
                    string[] comNumbers2 = item.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    if (comNumbers2.Length == 2)
                    {
                        // PublicMethod.GetInt converts the device and door text, and CreateBy is
                        // the logged-in user's KeyId. PermChild1 is generated only when
                        // ConfigHelper.GetOpenAttrVersion contains "1", as
                        // StringHelper.CreateIDCode() followed by the door text; otherwise it is
                        // "0", which the PermChild1 queries skip.
                        CompetenceListAuthorityModel tempModel = new CompetenceListAuthorityModel()
                        {
                            DeviceID = PublicMethod.GetInt(comNumbers2[0]),
                            ValidDoorNo = PublicMethod.GetInt(comNumbers2[1]),
                            GroupID = model.GroupID,
                            GroupMethod1 = model.GroupMethod1,
                            GroupMethod2 = model.GroupMethod2,
                            GroupMethod3 = model.GroupMethod3,
                            GroupMethodOffDuty = model.GroupMethodOffDuty,
                            HolidayID = model.HolidayID,
                            ObjectID = model.ObjectID,
                            OfflineOpenModeEnable = model.OfflineOpenModeEnable,
                            PermChild1 = ConfigHelper.GetOpenAttrVersion.Contains("1") ? StringHelper.CreateIDCode() + comNumbers2[1] : "0",//权限组子表1,两位设备编号+两位门编号
                            PermChild2 = model.PermChild2,
                            PermChild3 = model.PermChild3,
                            PermChild4 = model.PermChild4,
                            PermChild5 = model.PermChild5,
                            PermChild6 = model.PermChild6,
                            PermServiceCtrl = model.PermServiceCtrl,
                            RemoteConfirmNetwork = model.RemoteConfirmNetwork,
                            RemoteConfirmSms = model.RemoteConfirmSms,
                            SameGroup = model.SameGroup,
                            VerifyMode = model.VerifyMode,
                            VerifyPasswd = model.VerifyPasswd,
                            WeekID = model.WeekID,
                            CreateBy = LoginUtil._user.KeyId
                        };
                        // A rule row is identified by device, group ObjectID and door, so
                        // repeating a pair updates the stored row instead of inserting a
                        // duplicate.
                        IEnumerable<CompetenceListAuthorityModel> comAuthor = CompetenceListAuthorityDal.Instance.GetWhere(" and DeviceID = " + tempModel.DeviceID + " and ObjectID =" + tempModel.ObjectID + " and ValidDoorNo =" + tempModel.ValidDoorNo);
                        if (comAuthor != null && comAuthor.Count() > 0)
                        {
                            // Keeping the stored Id and PermChild1 leaves an existing child id
                            // unchanged across re-adds rather than generating a new one.
                            tempModel.Id = comAuthor.FirstOrDefault().Id;
                            tempModel.PermChild1 = comAuthor.FirstOrDefault().PermChild1;
                            CompetenceListAuthorityDal.Instance.Update(tempModel, "id", tempModel.Id.ToString());
                        }
                        else
                        {
                            // New pairs are inserted with the freshly built PermChild1.
                            CompetenceListAuthorityDal.Instance.InsertIdentityBy(tempModel, "id");
                        }
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// 修改授权规则对象
        /// </summary>
        /// <param name="model">授权规则对象，只可以更新可以编辑的项目</param>
        public void Update(CompetenceListAuthorityModel model, int keyValue)
        {
            try
            {
                // Only the editable settings are copied: DeviceID, ValidDoorNo and PermChild1
                // through PermChild6 keep their stored values, while ObjectID is overwritten, so
                // the row can move to another group. CreateDate is reset to now, which moves the
                // row within the permission queries ordered by CreateDate.
                CompetenceListAuthorityModel tempModel = CompetenceListAuthorityDal.Instance.Get(keyValue.ToString(), "id");
                if (tempModel != null)
                {
                    tempModel.ObjectID = model.ObjectID;
                    tempModel.GroupID = model.GroupID;
                    tempModel.GroupMethod1 = model.GroupMethod1;
                    tempModel.GroupMethod2 = model.GroupMethod2;
                    tempModel.GroupMethod3 = model.GroupMethod3;
                    tempModel.GroupMethodOffDuty = model.GroupMethodOffDuty;
                    tempModel.HolidayID = model.HolidayID;
                    tempModel.OfflineOpenModeEnable = model.OfflineOpenModeEnable;
                    tempModel.PermServiceCtrl = model.PermServiceCtrl;
                    tempModel.RemoteConfirmNetwork = model.RemoteConfirmNetwork;
                    tempModel.RemoteConfirmSms = model.RemoteConfirmSms;
                    tempModel.SameGroup = model.SameGroup;
                    tempModel.VerifyMode = model.VerifyMode;
                    tempModel.VerifyPasswd = model.VerifyPasswd;
                    tempModel.WeekID = model.WeekID;
                    tempModel.CreateBy = model.CreateBy;
                    tempModel.CreateDate = DateTime.Now;
                    CompetenceListAuthorityDal.Instance.Update(tempModel, "id", keyValue.ToString());
                }

            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// 根据权限组Id集合执行删除操作
        /// </summary>
        /// <param name="keyIds">权限组规则Id集合字符串</param>
        /// <param name="groupId">权限组Id</param>
        public bool Delete(string keyIds, string groupId)
        {
            bool bl = false;
            // An empty id string means there is nothing to delete and reports success.
            if (string.IsNullOrEmpty(keyIds))
            {
                return true;
            }

            //删除下载到设备
            this.DeletePermToDev(keyIds);

            // DeletePermToDev runs first because it reads these rule rows to find each device's
            // PermIDs. After this DELETE those rows are gone, and nothing would be cleared.
            string sqlText = string.Format(@"DELETE CompetenceListAuthority WHERE Id IN({0})", SafeIds(keyIds));
            DataBaseCom._db.ExecuteNonQuery(sqlText);

            //重新下载到设备
            this.SendPermToDev(groupId);
            
            // By this point SendPermToDev has re-queued the rules that remain in groupId.
            // Exceptions from any step propagate, so true is returned only when all three steps
            // ran.
            bl = true;


            return bl;
        }

        /// <summary>
        /// 根据筛选条件查询权限组对象
        /// </summary>
        /// <param name="where">筛选条件</param>
        public IEnumerable<CompetenceListAuthorityModel> GetWhere(string where)
        {
            // The where text is passed unchanged to the Dal.
            return CompetenceListAuthorityDal.Instance.GetWhere(where);
        }

        /// <summary>
        /// 查询出全部权限组对象
        /// </summary>
        public IEnumerable<CompetenceListAuthorityModel> GetAll()
        {
            return CompetenceListAuthorityDal.Instance.GetAll();
        }

        /// <summary>
        /// 根据用户ID获取对应的公共权限组
        /// </summary>
        /// <param name="empId">人员ID</param>
        public DataTable GetPublicEmpCompsByEmpID(int empId)
        {
            // empId is an int; the result holds only the Id column of each permission record for
            // that employee.
            string sqlText = string.Format(@"SELECT Id FROM CompetenceListAuthorityEmployee WHERE EmployeeId={0}", empId);

            return DataBaseCom._db.ExecuteDataTable(sqlText);
        }

        /// <summary>
        /// 刷新某个权限组规则到设备
        /// </summary>
        public void UpdateGroupPermToDev(string groupId)
        {
            // For each device in the group, queues a DelPermission for the group's PermIDs,
            // followed by one unbatched SetCompetence with all of that device's rows. The task
            // model is shared across devices, and TaskSetTime is refreshed before each insert.
            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "SetCompetence";
            task.TaskName = "设置权限组_公共";
            task.ActionType = true;
            task.TaskStatus = 0;

            DataTable dataTable = this.FindCompetenceListAuthorityDataTable(string.Empty, groupId);
            if (dataTable.Rows.Count == 0) return;//组为空时也直接返回

            IEnumerable<IGrouping<string, DataRow>> items = dataTable.Select().ToList().GroupBy(r => r["DeviceID"].ToString());//按设备分组
            foreach (IGrouping<string, DataRow> item in items)
            {
                //设备资料
                task.DeviceSerialNumber = item.First()["DeviceSerialNumber"].ToString();
                task.DeviceID = ConvertHelper.ToInt32(item.Key, 0);

                //生成权限ID组合字符串，用来生成指令文本
                List<string> permIds = new List<string>();
                // Grouping by PermID yields the distinct ids: rows with PermID 3, 3 and 7 give
                // "3,7".
                foreach (IGrouping<string, DataRow> permIdDr in item.GroupBy(r => r["PermID"].ToString()))
                {
                    permIds.Add(permIdDr.Key);
                }
                string permIdsStr = string.Join(",", permIds);

                //生成删除权限指令文本
                this.ClearGroupPermToDev(item.Key, task.DeviceSerialNumber, permIdsStr);

                //生成设置权限指令文本
                DataTable temp = dataTable.Clone();
                // The device's rows are copied into a cloned table by value, because the original
                // rows belong to dataTable.
                item.ToList().ForEach((DataRow r) => { temp.Rows.Add(r.ItemArray); });
                temp.Columns.Remove("DeviceSerialNumber");
                temp.Columns.Remove("DeviceID");
                task.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", temp);
                // true + "" is "True", so this is the same boolean-to-1/0 replacement used by the
                // other payloads.
                task.TaskContents = task.TaskContents.Replace(true + "", "1").Replace(false + "", "0");

                task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
            }
        }

        /// <summary>
        /// 刷新某个公共权限组规则到设备
        /// </summary>
        public void UpdateGroupPermToDev_Visitor(string groupId)
        {
            // Same delete-then-set sequence using the visitor public group rows, so the PermIDs
            // cleared and sent are CompetenceGroupDId values.
            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "SetCompetence";
            task.TaskName = "设置访客权限组_公共";
            task.ActionType = true;
            task.TaskStatus = 0;

            DataTable dataTable = this.FindCompetenceListAuthorityDataTable_Visitor(groupId);
            if (dataTable.Rows.Count == 0) return;//组为空时也直接返回

            IEnumerable<IGrouping<string, DataRow>> items = dataTable.Select().ToList().GroupBy(r => r["DeviceID"].ToString());//按设备分组
            foreach (IGrouping<string, DataRow> item in items)
            {
                //设备资料
                task.DeviceSerialNumber = item.First()["DeviceSerialNumber"].ToString();
                task.DeviceID = ConvertHelper.ToInt32(item.Key, 0);

                //生成权限ID组合字符串，用来生成指令文本
                List<string> permIds = new List<string>();
                // Distinct PermIDs of this device, joined below into the delete command's id list.
                foreach (IGrouping<string, DataRow> permIdDr in item.GroupBy(r => r["PermID"].ToString()))
                {
                    permIds.Add(permIdDr.Key);
                }
                string permIdsStr = string.Join(",", permIds);

                //生成删除权限指令文本
                this.ClearGroupPermToDev(item.Key, task.DeviceSerialNumber, permIdsStr);

                //生成设置权限指令文本
                DataTable temp = dataTable.Clone();
                item.ToList().ForEach((DataRow r) => { temp.Rows.Add(r.ItemArray); });
                temp.Columns.Remove("DeviceSerialNumber");
                temp.Columns.Remove("DeviceID");
                task.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", temp);
                task.TaskContents = task.TaskContents.Replace(true + "", "1").Replace(false + "", "0");

                task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
            }
        }


        /// <summary>
        /// 删除权限指令下发到设备
        /// </summary>
        /// <param name="devId">设备Id</param>
        /// <param name="sn">序列号</param>
        /// <param name="permIdsStr">权限Id集合字符串</param>
        public void ClearGroupPermToDev(string devId, string sn, string permIdsStr)
        {
            // Queues one DelPermission task with the id list placed between literal quotes: "3,7"
            // gives {"TabCommand":[{"DelPermission":"3,7"}]}. A non-numeric devId becomes device
            // 0.
            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "DelPermission";
            task.TaskName = "删除权限组信息_公共";
            task.ActionType = true;
            task.TaskStatus = 0;

            task.DeviceSerialNumber = sn;
            task.DeviceID = ConvertHelper.ToInt32(devId, 0);
            task.TaskContents = "{\"TabCommand\":[{\"DelPermission\":\"" + permIdsStr + "\"}]}";

            task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
        }

        /// <summary>
        /// 根据权限组规则Id集合清除设备中对应的权限
        /// </summary>
        public void DeletePermToDev(string compIds)
        {
            // Only deletions are queued. Rows from both the rights and the visitor relations of
            // the given rule ids are combined, so both kinds of PermID are cleared on each device.
            DataTable dataTable = this.GetGroupCompForDevByCompIds(compIds);
            if (dataTable.Rows.Count == 0) return;//组为空时也直接返回

            IEnumerable<IGrouping<string, DataRow>> items = dataTable.Select().ToList().GroupBy(r => r["DeviceID"].ToString());//按设备分组
            foreach (IGrouping<string, DataRow> item in items)
            {
                string devSn = item.First()["DeviceSerialNumber"].ToString();

                //生成权限ID组合字符串，用来生成指令文本
                List<string> permIds = new List<string>();
                // Distinct PermIDs per device; duplicates from several doors collapse into one id.
                foreach (IGrouping<string, DataRow> permIdDr in item.GroupBy(r => r["PermID"].ToString()))
                {
                    permIds.Add(permIdDr.Key);
                }
                string permIdsStr = string.Join(",", permIds);

                //生成删除权限指令文本
                this.ClearGroupPermToDev(item.Key, devSn, permIdsStr);
            }
        }

        /// <summary>
        /// 根据权限组Id下发权限规则到设备
        /// </summary>
        /// <param name="groupId">权限组Id</param>
        public void SendPermToDev(string groupId)
        {
            // Queues one unbatched SetCompetence per device that holds the group's rules,
            // combining ordinary and visitor public permissions.
            DeviceTaskModel task = new DeviceTaskModel();
            task.TaskCommand = "SetCompetence";
            task.TaskName = "设置权限组_公共";
            task.ActionType = true;
            task.TaskStatus = 0;

            DataTable dataTable = this.FindCompetenceListAuthorityDataTable(string.Empty, groupId);//查询出授权规则
            DataTable dataTable2 = this.FindCompetenceListAuthorityDataTable_Visitor(groupId);//查询出授权规则-访客权限授权规则
            for (int i = 0; i < dataTable2.Rows.Count; i++)
            {
               // Rows are appended by position. Both queries list PermID, ReaderID, the rule
               // fields and then the device id and serial number in the same order, so the values
               // line up even though the visitor query spells its column DeviceId.
               dataTable.Rows.Add(dataTable2.Rows[i].ItemArray);
            }

            // The empty check comes after merging, so a group with only visitor rows still gets
            // tasks.
            if (dataTable.Rows.Count == 0) return;//组为空时也直接返回

            IEnumerable<IGrouping<string, DataRow>> items = dataTable.Select().ToList().GroupBy(r => r["DeviceID"].ToString());
            foreach (IGrouping<string, DataRow> item in items)
            {
                //设备资料
                task.DeviceSerialNumber = item.First()["DeviceSerialNumber"].ToString();
                task.DeviceID = ConvertHelper.ToInt32(item.Key, 0);
               
                // Each device's rows are copied by value into a cloned table before the device
                // columns are removed.
                DataTable temp = dataTable.Clone();
                item.ToList().ForEach((DataRow r) => { temp.Rows.Add(r.ItemArray); });
                temp.Columns.Remove("DeviceSerialNumber");
                temp.Columns.Remove("DeviceID");
                task.TaskContents = JSONhelper.DataTableToNameJson("TabPermission", temp);
                task.TaskContents = task.TaskContents.Replace(true + "", "1").Replace(false + "", "0");

                task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
            }
        }

        /// <summary>
        /// 根据权限组规则Id集合生成权限规则数据集
        /// </summary>
        /// <param name="compIds">权限组规则树集合字符串</param>
        public DataTable GetGroupCompForDevByCompIds(string compIds)
        {
            //R为用户权限组信息
            string sql = string.Format(@"select r.PermID,D.DeviceID,D.DeviceSerialNumber,
                            DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl
                            from CompetenceListAuthorityRight as r 
                            inner join CompetenceListAuthority as a on r.CompetenceListAuthorityGroupId=a.ObjectID
                            inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo
                            INNER JOIN DeviceList D ON D.DeviceID=a.DeviceID
							WHERE a.Id IN({0})
                            UNION ALL
                            select r.CompetenceGroupDId PermID,D.DeviceId,D.DeviceSerialNumber,DoorList.DoorNo as ReaderID,a.VerifyMode,a.VerifyPasswd,
                            a.WeekID,a.HolidayID,a.GroupID,a.SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            a.PermChild1,a.PermChild2,a.PermChild3,a.PermChild4,a.PermChild5,a.PermChild6,ISNULL(a.PermServiceCtrl,0) as PermServiceCtrl								
                            from Visitor_PublicPermDevPermRelation as r 
                            inner join CompetenceListAuthority as a on r.CompetenceListAuthorityGroupId=a.ObjectID
                            inner join DoorList on a.DeviceID=DoorList.DeviceID and a.ValidDoorNo=DoorList.DoorNo
                            INNER JOIN DeviceList D ON D.DeviceID=a.DeviceID
							WHERE a.Id IN({1})"
                                , SafeIds(compIds), SafeIds(compIds));
            // The UNION ALL stacks rights rows, whose PermID comes from
            // CompetenceListAuthorityRight, and visitor relation rows, whose PermID is
            // CompetenceGroupDId, for the same rule ids. Column names come from the first select,
            // so every row exposes DeviceID, and both IN lists receive the same SafeIds output.
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 查询权限组并返回数据集（在权限组阶段中如果权限组符合该权限组那么返回数据集）
        /// </summary>
        /// <param name="compIds">授权规则Id集合</param>
        /// <param name="permId">权限组Id </param>
        public DataTable FindCompetenceListAuthorityDataTable(string compIds, int permId)
        {
            // Reads rule rows directly, without the rights or DoorList joins. permId is written
            // into every row as PermID and ValidDoorNo serves as ReaderID, and an empty compIds
            // selects every rule row.
            string where01 = string.Empty;
            if (!string.IsNullOrEmpty(compIds))
            {
                where01 = string.Format("Where Id IN({0})", SafeIds(compIds));
            }

            string sql = string.Format(@"select {0} PermID,ValidDoorNo as ReaderID,VerifyMode,VerifyPasswd,WeekID,HolidayID,GroupID,SameGroup,
                            Convert(varchar(10),GroupMethod1)+'-'+Convert(varchar(10),GroupMethod2)+'-'+Convert(varchar(10),GroupMethod3) as GroupMethod,
                            Convert(varchar(10),RemoteConfirmSms)+','+Convert(varchar(10),RemoteConfirmNetwork) as RemoteConfirm,
                            PermChild1,PermChild2,PermChild3,PermChild4,PermChild5,PermChild6,ISNULL(PermServiceCtrl,0) as PermServiceCtrl
                            from CompetenceListAuthority {1} ORDER BY ValidDoorNo", permId, where01);
            return DataBaseCom._db.ExecuteDataTable(sql, null);
        }

        /// <summary>
        /// 过滤ID组合字符串，只保留整数ID
        /// </summary>
        /// <param name="ids">ID组合字符串，逗号分隔</param>
        private static string SafeIds(string ids)
        {
            // Null or empty input is returned unchanged. Otherwise tokens are trimmed and kept
            // only if int.TryParse accepts them, so "1, 2,x,3" becomes "1,2,3" and no other text
            // from the id string reaches the SQL.
            if (string.IsNullOrEmpty(ids))
            {
                return ids;
            }
            int value;
            return string.Join(",", ids.Split(',').Select(t => t.Trim()).Where(t => int.TryParse(t, out value)));
        }
    }
}
