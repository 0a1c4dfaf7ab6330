/*
 * Stores overtime periods and turns a per-employee set of them into device tasks.
 * DownloadCompetence looks up every device and card each employee is bound to and groups those
 * pairs by device. It then writes one SetExtraPeriod task per device through DeviceTaskDal, whose
 * contents are a JSON table of card, date and start and end time rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Model.Access684;


namespace QuameNex.Bll.Access684
{
    public class ExtraHourBll
    {
        /// <summary>
        /// 单列实例
        /// </summary>
        public static ExtraHourBll Instance
        {
            get { return SingletonProvider<ExtraHourBll>.Instance; }
        }

        public int Insert(ExtraHour mod)
        {
            return DataBaseCom._db.InsertIdentityBy(mod, "id");
        }
        public void DownloadCompetence(Dictionary<int, ExtraHour> extraHours)
        {
            //批量下载加班时间段到考勤机
            List<modForTask> modForTasks = new List<modForTask>();
            // An employee's single ExtraHour is reused for every device and card pair found for
            // them. An empty dictionary produces no tasks.
            foreach (var EmpID in extraHours.Keys)
            {
                //获取考勤机序列，卡号
                DataTable dt = QuameNex.Access684.Dal.CompetenceListDDal.Instance.GetCardDevicesByEmpID(EmpID);
                foreach (DataRow item in dt.Rows)
                {
                    modForTasks.Add(new modForTask() { DeviceID = item["DeviceID"].ToString(), CardNo = item["CardNo"].ToString(), Mod = extraHours[EmpID] });
                }

            }

            // Grouping by DeviceID makes one task per device; for example, two employees on device
            // 7 give one task holding both cards' rows.
            foreach (var mod in modForTasks.GroupBy(x => { return x.DeviceID; }))
            {
                //生成下载任务
                DeviceTaskModel task = new DeviceTaskModel();
                task.TaskCommand = "SetExtraPeriod";
                task.TaskName = "设置加班时段";
                task.ActionType = true;
                task.TaskStatus = 0;

                DataTable taskTable = new DataTable();
                taskTable.Columns.Add("CardID");
                taskTable.Columns.Add("Date");
                taskTable.Columns.Add("TimeStart");
                taskTable.Columns.Add("TimeEnd");
                foreach (var item in mod)
                {
                    DataRow dr = taskTable.NewRow();
                    dr["CardID"] = QuameNex.Common.FunTools.GenerateCardID(item.CardNo);
                    dr["Date"] = item.Mod.Date.ToString("yyyy-MM-dd");
                    dr["TimeStart"] = item.Mod.StartTime;
                    dr["TimeEnd"] = item.Mod.EndTime;
                    taskTable.Rows.Add(dr);
                }

                task.TaskContents = QuameNex.Common.JSONhelper.DataTableToNameJson("TabExtraPeriod", taskTable);
                // Every occurrence of True or False in the JSON text is rewritten to 1 or 0, not
                // only boolean values.
                task.TaskContents = task.TaskContents.Replace("True", "1").Replace("False", "0");
                 // The group key is the DeviceID text read from the data row; a non-numeric key
                 // becomes 0.
                 int deviceID = QuameNex.Common.ConvertHelper.ToInt32(mod.Key, 0);
                DataTable deviceInfo = DeviceListDal.Instance.GetDeviceSerialNumberBy(deviceID);

                task.DeviceSerialNumber = deviceInfo.Rows[0]["DeviceSerialNumber"].ToString();
                task.DeviceID = deviceID;
                // The set time is local time in yyyy-MM-dd HH:mm:ss form, stored as text.
                task.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                DeviceTaskDal.Instance.InsertIdentityBy(task, "taskid");
            }



        }


        /// <summary>
        /// Pairs one device and card with the overtime period to send to it. It is used only to
        /// group rows before building tasks.
        /// </summary>
        private class modForTask
        {

            public string DeviceID { get; set; }

            public string CardNo { get; set; }

            public ExtraHour Mod { get; set; }
        }
    }
}
