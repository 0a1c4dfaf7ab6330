/*
 * Manages the time slots (HolidayList rows) of Holiday plans. It deletes a plan's slots, fetches
 * the other slots on the same date for comparison, and collects every plan that a device's
 * permissions refer to, together with its slots.
 */
using System;
using System.Linq;
using QuameNex.Common.Data;
using QuameNex.Access684.Model;
using System.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class HolidayListDal : BaseRepository<HolidayListModel>
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static HolidayListDal Instance
        {
            get { return SingletonProvider<HolidayListDal>.Instance; }
        }

        /// <summary>
        /// 删除指定节假日计划
        /// </summary>
        /// <param name="HolidayID"></param>
        /// <returns></returns>
        public int DeleteHolidayListBy(Int32 HolidayID)
        {
            // Removes every slot of the plan in one statement.
            string strSql = "delete HolidayList where HolidayID=@HolidayID";
            return DataBaseCom._db.ExecuteNonQuery(strSql, new { HolidayID });
        }

        /// <summary>
        /// 指定日期周时段可对比节假日设置
        /// </summary>
        /// <param name="HolidayListID"></param>
        /// <param name="HolidayID"></param>
        /// <param name="HolidayDate"></param>
        /// <returns></returns>
        public DataTable GetHolidayListBy(Int32 HolidayListID, Int32 HolidayID, string HolidayDate)
        {
            // The slot being edited is excluded by its ID so that its old times are not compared
            // with themselves; an ID that matches no row returns all slots of the plan on that
            // date.
            string strSql = @"select StartTime,EndTime from HolidayList where HolidayListID!=@HolidayListID and HolidayID=@HolidayID 
                            and HolidayDate=@HolidayDate order by HolidayListID asc";
            return DataBaseCom._db.ExecuteDataTable(strSql, new { HolidayListID, HolidayID, HolidayDate });
        }

        /// <summary>
        /// 获取配置节假日列表
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetHolidayListBy(Int32 DeviceID)
        {
            // A plan is included when a group mapped to the device has a CompetenceList entry
            // whose ValidDoorNo is one of the device's doors, or when CompetenceListAuthority
            // names the plan for the device directly. UNION removes plans found both ways. Each
            // slot of each included plan is one row, ordered by plan ID, with HolidayID renamed
            // HolidayPlanID and IsLoop passed through.
            string strSql = @"select Holiday.HolidayID as HolidayPlanID,
                            HolidayList.HolidayDate as Date,
                            HolidayList.StartTime as TimeStart,
                            HolidayList.EndTime as TimeEnd,
                            HolidayList.IsLoop
                            from Holiday
                            inner join HolidayList on Holiday.HolidayID=HolidayList.HolidayID
                            where 
                            Holiday.HolidayID in(select distinct CompetenceList.HolidayID
                            from CompetenceListD
                            inner join CompetenceList on CompetenceListD.CompetenceGroupID=CompetenceList.CompetenceGroupID
                            inner join DoorList on CompetenceListD.DeviceID=DoorList.DeviceID
                            and CompetenceList.ValidDoorNo=DoorList.DoorNo
                            where CompetenceListD.DeviceID=@DeviceID
							Union
							SELECT DISTINCT HolidayID from CompetenceListAuthority where DeviceID=@DeviceID
                            )
                            order by Holiday.HolidayID asc";

            return DataBaseCom._db.ExecuteDataTable(strSql, new { DeviceID });
        }
    }
}
