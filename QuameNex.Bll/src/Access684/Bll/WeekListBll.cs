/*
 * Manages week programme detail rows, which are time spans on particular weekdays of a week
 * programme. CheckData rejects a span whose start is not before its end, or that meets a span
 * already stored for the same week and weekday. AddWeekList takes a comma-separated list of
 * weekdays and tries one insert per day with a shared model. UpdateWeekList checks and rewrites
 * one row. Exceptions in add and update are caught, and their text is returned as the message.
 */
using System;
using QuameNex.Common;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Bll;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 周编程明细业务类
    /// </summary>
    public class WeekListBll
    {
        public static WeekListBll Instance
        {
            get { return SingletonProvider<WeekListBll>.Instance; }
        }

        public int Add(WeekListModel model)
        {
            return WeekListDal.Instance.Insert(model);

        }
        public int Update(WeekListModel model)
        {
            return WeekListDal.Instance.Update(model);
        }
        public int Delete(int keyid)
        {
            return WeekListDal.Instance.Delete(keyid);
        }


        /// <summary>
        /// 时间段是否重叠
        /// </summary>
        /// <param name="WeekListID"></param>
        /// <param name="WeekID"></param>
        /// <param name="WeekDay"></param>
        /// <param name="sdate1"></param>
        /// <param name="edate1"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        private bool CheckData(int WeekListID, int WeekID,int WeekDay, DateTime sdate1, DateTime edate1, ref string Msg)
        {
            // Equal start and end times also fail, so a zero-length span such as 10:00 to 10:00 is
            // refused.
            if (sdate1 >= edate1)
            {
                Msg = "开始时间不能大于等于结束时间";
                return false;
            }

            DateTime sdate2, edate2;
            // GetWeekListBy supplies the stored spans; add passes 0 for WeekListID and update
            // passes the row being edited. The scan stops at the first clash and names that row's
            // times in Msg.
            foreach (System.Data.DataRow row in WeekListDal.Instance.GetWeekListBy(WeekListID, WeekID, WeekDay).Rows)
            {
                sdate2 = Convert.ToDateTime(row["StartTime"]);
                edate2 = Convert.ToDateTime(row["EndTime"]);

                // Given a stored row that starts no later than it ends, the tests catch every
                // shared instant, boundaries included. Stored 13:00-17:00 blocks 17:00-18:00
                // (first test) and 12:00-13:00 (fourth test), while 17:30-18:00 is accepted.
                if ((sdate1 >= sdate2 && sdate1 <= edate2) ||
                    (sdate1 >= sdate2 && edate1 <= edate2) ||
                    (sdate1 <= sdate2 && edate1 > edate2) ||
                    (sdate1 <= sdate2 && edate1 >= sdate2 && edate1 <= edate2))
                {
                   
                    Msg = "当前时间段不能与 [" + row["StartTime"].ToString() + "-" + row["EndTime"].ToString() + "] 时段交叉！请重新输入。";

                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// 添加周编程明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddWeekList(WeekListModel model, string WeekDays)
        {
            int result = 0;
            string message = "AddFailed";

            try
            {
                // PublicMethod.GetInt converts each comma-separated part, so "1,3,5" gives three
                // passes of the loop below.
                int[] WeekDylist = WeekDays.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();

                for (int i = 0; i < WeekDylist.Length; i++)
                {
                    // The one model object is reused: each pass sets WeekDay before checking and
                    // inserting, so after the loop it holds the last day.
                    model.WeekDay = WeekDylist[i];

                    DateTime sdate1 = Convert.ToDateTime(model.StartTime);
                    DateTime edate1 = Convert.ToDateTime(model.EndTime);

                    if (CheckData(0, model.WeekID, model.WeekDay, sdate1, edate1,ref message))
                    {
                        // result keeps the latest successful insert ID and message the latest
                        // outcome. For "1,3,5" with day 5 clashing, Data is day 3's ID, Success is
                        // true and Message is the clash text.
                        result = WeekListDal.Instance.InsertIdentityBy(model, "weeklistid");

                        if (result > 0)
                        {
                            message = "添加成功";

                            OperateLogBll.Log("添加周编程明细", result.ToString(), OperationType.Add);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 修改周编程明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateWeekList(WeekListModel model)
        {
            int result = 0;
            string message = "UpdateFailed";
            try
            {
                DateTime sdate1 = Convert.ToDateTime(model.StartTime);
                DateTime edate1 = Convert.ToDateTime(model.EndTime);

              
                // Update checks only the model's current WeekDay.
                if (CheckData(model.WeekListID, model.WeekID, model.WeekDay, sdate1, edate1,ref message))
                {
                     result = WeekListDal.Instance.Update(model, "weeklistid", model.WeekListID.ToString());
                     if (result > 0)
                     {
                         OperateLogBll.Log("修改周编程明细", model.WeekListID.ToString(), OperationType.Update);
                         message = "UpdateSuccess";
                     }
                    
                }

            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 删除周编程明细
        /// </summary>
        /// <param name="WeekListID"></param>
        /// <returns></returns>
        public string DeleteWeekList(int WeekListID)
        {
            string message = "DeleteFailed";

            // Deletes by weeklistid with no transaction or log entry; Success follows the return
            // value.
            int result = WeekListDal.Instance.Delete(WeekListID, "weeklistid");
            if (result > 0)
            {  
                message = "DeleteSuccess";
            }

            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }




    }    
}
