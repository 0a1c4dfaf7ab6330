/*
 * Manages door opening time zones: plain add, update and delete pass to DoorTimeZoneDal, while
 * CheckData and CheckDataDoorOption reject a range whose start is not before its end or that
 * overlaps a stored range. AddDoorTimeZoneList validates one range against the device for every
 * chosen weekday before inserting it for each door and weekday. UpdateDoorTimeZone validates
 * against one door before saving and returns a JsonMessage string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 开门时间段
    /// </summary>
    public class DoorTimeZoneBll
    {
        /// <summary>
        /// 获取访问器实例
        /// </summary>
        public static DoorTimeZoneBll Instance
        {
            get { return Provider.SingletonProvider<DoorTimeZoneBll>.Instance; }
        }

        /// <summary>
        /// 新建门信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Add(DoorTimeZoneModel model)
        {
            return DoorTimeZoneDal.Instance.Insert(model);
        }


        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Update(DoorTimeZoneModel model)
        {
            return DoorTimeZoneDal.Instance.Update(model);
        }

        /// <summary>
        /// 删除门数据
        /// </summary>
        /// <param name="keyid"></param>
        /// <returns></returns>
        public int Delete(int keyid)
        {
            return DoorTimeZoneDal.Instance.Delete(keyid);
        }


        /// <summary>
        /// 检查数据是否符合
        /// </summary>
        /// <param name="DoorID"></param>
        /// <param name="WeekDay"></param>
        /// <param name="TimeZoneID"></param>
        /// <param name="sdate1"></param>
        /// <param name="edate1"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public bool CheckData(int DoorID, int WeekDay, int TimeZoneID, DateTime sdate1, DateTime edate1, ref string Msg)
        {
            // Ranges must be strictly increasing; equal start and end is rejected too.
            if (sdate1 >= edate1)
            {
                Msg = "开始时间不能大于等于结束时间";
                return false;
            }
            DataTable dt = DoorTimeZoneDal.Instance.GetDoorTimeZoneBy(DoorID, WeekDay, TimeZoneID);
            foreach (DataRow dr in dt.Rows)
            {
                DateTime sdate2 = Convert.ToDateTime(dr["TimeZoneStart"]);
                DateTime edate2 = Convert.ToDateTime(dr["TimeZoneEnd"]);

                // Together the tests catch any overlap, shared endpoints included: against a
                // stored 08:00-12:00, a new 12:00-14:00 fails the first test because 12:00 lies
                // inside, and 07:00-13:00 fails the third because it encloses the stored range.
                if ((sdate1 >= sdate2 && sdate1 <= edate2)
                    || (sdate1 >= sdate2 && edate1 <= edate2)
                    || (sdate1 <= sdate2 && edate1 > edate2)
                    || (sdate1 <= sdate2 && edate1 >= sdate2 && edate1 <= edate2))
                {
                    // The message names the conflicting row's door, weekday and option so the user
                    // can find it.
                    Msg = "当前时间段不能与 门[" + dr["DoorName"].ToString() + "," + dr["WeekDayName"].ToString() + "," + dr["DoorOptionName"].ToString() + "] 时段交叉！请重新输入";
                    return false;
                }
            }
            return true;
        }
        private bool CheckDataDoorOption(int deviceId, int DoorOption, int WeekDay, int TimeZoneID, DateTime sdate1, DateTime edate1, ref string Msg)
        {
            if (sdate1 >= edate1)
            {
                // Unlike CheckData, this case is reported as the code STimeETime rather than a
                // sentence.
                Msg = "STimeETime";
                return false;
            }
            // Stored ranges are looked up by device, weekday, time zone id and door option, not by
            // door, so a clash with any door of the device blocks the range.
            DataTable dt = DoorTimeZoneDal.Instance.GetDeviceDoorTimezone(deviceId, WeekDay, TimeZoneID, DoorOption);
            foreach (DataRow dr in dt.Rows)
            {
                DateTime sdate2 = Convert.ToDateTime(dr["TimeZoneStart"]);
                DateTime edate2 = Convert.ToDateTime(dr["TimeZoneEnd"]);

                if ((sdate1 >= sdate2 && sdate1 <= edate2)
                    || (sdate1 >= sdate2 && edate1 <= edate2)
                    || (sdate1 <= sdate2 && edate1 > edate2)
                    || (sdate1 <= sdate2 && edate1 >= sdate2 && edate1 <= edate2))
                {
                    Msg = "当前时间段不能与 门[" + dr["DoorName"].ToString() + "," + dr["WeekDayName"].ToString() + "," + dr["DoorOptionName"].ToString() + "] 时段交叉！请重新输入。";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 新增数据
        /// </summary>
        /// <returns></returns>
        public bool AddDoorTimeZoneList(DoorTimeZoneModel model, List<DoorListModel> doors, List<int> WeekDays, int deviceId)
        {
            try
            {
                // A fresh model holds only the range and option; its TimeZoneID is never set, so
                // the checks receive the int default 0.
                var mod = new DoorTimeZoneModel();
                mod.TimeZoneStart = model.TimeZoneStart;
                mod.TimeZoneEnd = model.TimeZoneEnd;
                mod.DoorOption = model.DoorOption;
                DateTime sdate1 = Convert.ToDateTime(mod.TimeZoneStart);
                DateTime edate1 = Convert.ToDateTime(mod.TimeZoneEnd);
                string msg = "";
                // Every weekday is checked before any insert, so a clash leaves nothing written;
                // the text in msg is dropped and the caller only sees false.
                for (int checkIndex = 0; checkIndex < WeekDays.Count; checkIndex++)
                {
                    if (!CheckDataDoorOption(deviceId, Convert.ToInt32(mod.DoorOption), WeekDays[checkIndex], mod.TimeZoneID, sdate1, edate1, ref msg))
                    {
                        return false;
                    }
                }
                for (int doorIndex = 0; doorIndex < doors.Count; doorIndex++)
                {
                    for (int weeDaysIndex = 0; weeDaysIndex < WeekDays.Count; weeDaysIndex++)
                    {
                        // The same object is reused for each door and weekday pair, e.g. 2 doors
                        // and 3 weekdays insert 6 rows.
                        mod.WeekDay = WeekDays[weeDaysIndex];
                        mod.DoorID = doors[doorIndex].DoorID;

                        DoorTimeZoneDal.Instance.InsertIdentityBy(mod, "timezoneid");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions, such as an unparsable time in Convert.ToDateTime, are logged and
                // turned into false; rows inserted before the exception remain.
                LogHelper.logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// 修改门禁时间段
        /// </summary>
        /// <returns></returns>
        public string UpdateDoorTimeZone(DoorTimeZoneModel model)
        {
            int result = 0;
            string resultCode = "UpdateFailed";

            // resultCode is passed as Msg, so on a failed check the reply carries CheckData's
            // message instead of UpdateFailed.
            if (CheckData(model.DoorID, model.WeekDay, model.TimeZoneID, Convert.ToDateTime(model.TimeZoneStart), Convert.ToDateTime(model.TimeZoneEnd), ref  resultCode))
            {
                result = DoorTimeZoneDal.Instance.Update(model, "timezoneid", model.TimeZoneID.ToString());
                if (result > 0) { resultCode = "UpdateSuccess"; }
            }

            return new JsonMessage { Data = result.ToString(), Message = resultCode, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 删除门禁时间段
        /// </summary>
        /// <param name="TimeZoneID"></param>
        /// <returns></returns>
        public bool DeleteDoorTimeZone(int TimeZoneID)
        {
            // Deletes by the timezoneid key and reports whether any row was affected.
            return DoorTimeZoneDal.Instance.Delete(TimeZoneID, "timezoneid") > 0;
        }
    }
}
