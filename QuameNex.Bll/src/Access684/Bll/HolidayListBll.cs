/*
 * Manages holiday detail rows, which are time spans attached to a holiday on given dates. Add and
 * update parse the start and end times and run CheckData against the spans already stored for the
 * same holiday and date. Only spans that pass are written; add accepts a comma-separated date list
 * and tries one insert per date. Exceptions inside add and update are caught, and their text is
 * returned as the JsonMessage message with Success = result > 0.
 */
using System;
using System.Data;
using QuameNex.Common;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Common.Provider;
using QuameNex.Bll;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 假日明细业务类
    /// </summary>
    public class HolidayListBll
    {
        public static HolidayListBll Instance
        {
            get { return SingletonProvider<HolidayListBll>.Instance; }
        }

        public int Add(HolidayListModel model)
        {
            return HolidayListDal.Instance.Insert(model);

        }
        public int Update(HolidayListModel model)
        {
            return HolidayListDal.Instance.Update(model);
        }
        public int Delete(int keyid)
        {
            return HolidayListDal.Instance.Delete(keyid);
        }


        /// <summary>
        /// 时间段是否重叠
        /// </summary>
        /// <param name="HolidayListID"></param>
        /// <param name="HolidayID"></param>
        /// <param name="HolidayDate"></param>
        /// <param name="sdate1"></param>
        /// <param name="edate1"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        private bool CheckData(int HolidayListID, int HolidayID, string HolidayDate, DateTime sdate1, DateTime edate1,ref string Msg)
        {
            // A span must end strictly after it starts, so equal times such as 09:00 to 09:00 are
            // refused.
            if (sdate1 >= edate1)
            {
                Msg = "开始时间不能大于等于结束时间";

                return false;
            }

            DateTime sdate2, edate2;
            // GetHolidayListBy supplies the stored spans; add passes 0 as HolidayListID and update
            // passes the edited row's ID. The scan stops at the first clashing row and puts its
            // times into Msg.
            foreach (DataRow row in HolidayListDal.Instance.GetHolidayListBy(HolidayListID, HolidayID, HolidayDate).Rows)
            {
                sdate2 = Convert.ToDateTime(row["StartTime"]);
                edate2 = Convert.ToDateTime(row["EndTime"]);

                // For stored rows whose start is not after their end, the four tests reject any
                // span that shares an instant with the row, touching ends included. Stored
                // 08:00-12:00 blocks 12:00-14:00 (first test) and 07:00-13:00 (third test), while
                // 12:01-14:00 passes.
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
        /// 添加假日明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddHolidayList(HolidayListModel model)
        {
            int result = 0;
            string message = "AddFailed";

            try
            {
                // If StartTime or EndTime cannot be converted, the exception is caught below and
                // its text is returned as the message.
                DateTime sdate1 = Convert.ToDateTime(model.StartTime);
                DateTime edate1 = Convert.ToDateTime(model.EndTime);
                // Each comma-separated part is one date, so a list of two dates gives two overlap
                // checks and up to two inserts.
                var holidaydates = model.HolidayDate.Split(',');

                for (int i = 0; i < holidaydates.Length; i++)
                {
                    if (CheckData(0, model.HolidayID, holidaydates[i],sdate1, edate1,ref message))
                    {
                        // The same model is reused for every date, so after the loop HolidayDate
                        // holds only the last date. result keeps the ID of the latest successful
                        // insert and message the latest outcome: with three dates where the third
                        // clashes, Data is the second row's ID and Message is the clash text.
                        model.HolidayDate = holidaydates[i];

                        result = HolidayListDal.Instance.InsertIdentityBy(model, "holidaylistid");

                        if (result > 0)
                        {
                            OperateLogBll.Log("添加假日编程明细", result.ToString(), OperationType.Add);
                            message = "添加成功";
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
        /// 修改假日明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateHolidayList(HolidayListModel model)
        {
            int result = 0;
            string message = "UpdateFailed";
            try
            {
                DateTime sdate1 = Convert.ToDateTime(model.StartTime);
                DateTime edate1 = Convert.ToDateTime(model.EndTime);

                // Unlike add, update checks only the single date already in model.HolidayDate.
                if (CheckData(model.HolidayListID, model.HolidayID, model.HolidayDate, sdate1, edate1,ref message))
                {
                    result = HolidayListDal.Instance.Update(model, "holidaylistid", model.HolidayListID.ToString());
                    if (result > 0)
                    {
                        OperateLogBll.Log("修改假日编程明细", model.HolidayListID.ToString(), OperationType.Update);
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
        /// 删除假日明细
        /// </summary>
        /// <param name="HolidayListID"></param>
        /// <returns></returns>
        public string DeleteHolidayList(int HolidayListID)
        {
            string message = "DeleteFailed";

            // Deletes by holidaylistid with no transaction and no log entry; Data is whatever
            // Delete returns.
            int result = HolidayListDal.Instance.Delete(HolidayListID, "holidaylistid");
            if (result > 0)
            {
                message = "DeleteSuccess";
            }


            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();

        }




    }    
}
