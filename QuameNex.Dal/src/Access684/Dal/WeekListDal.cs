/*
 * Manages the per-weekday time slots (WeekList rows) of Week plans. It deletes a plan's slots,
 * fetches the other slots on the same weekday for comparison, collects the plans a device uses
 * together with their slots, and reads a plan's IsDefault flag.
 */
using System;
using System.Linq;
using QuameNex.Common.Data;
using QuameNex.Access684.Model;
using System.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class WeekListDal : BaseRepository<WeekListModel>
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static WeekListDal Instance
        {
            get { return SingletonProvider<WeekListDal>.Instance; }
        }

        /// <summary>
        /// 删除指定星期计划
        /// </summary>
        /// <param name="WeekID"></param>
        /// <returns></returns>
        public int DeleteWeekListBy(Int32 WeekID)
        {
            // Removes every slot of the plan in one statement.
            string strSql = "delete WeekList where WeekID=@WeekID";
            return DataBaseCom._db.ExecuteNonQuery(strSql, new { WeekID });
        }

        /// <summary>
        /// 指定星期时段可对比数据
        /// </summary>
        /// <param name="WeekListID"></param>
        /// <param name="WeekID"></param>
        /// <param name="WeekDay"></param>
        /// <returns></returns>
        public DataTable GetWeekListBy(Int32 WeekListID, Int32 WeekID, Int32 WeekDay)
        {
            // The slot being edited is excluded by its ID so that it is not compared with its own
            // old times; an ID matching no row returns every slot of that weekday in the plan.
            string strSql = @"select StartTime,EndTime from WeekList where WeekListID!=@WeekListID and WeekID=@WeekID 
                            and WeekDay=@WeekDay order by WeekListID asc";
            return DataBaseCom._db.ExecuteDataTable(strSql, new { WeekListID, WeekID, WeekDay });
        }

        /// <summary>
        /// 获取配置星期列表
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetWeekListBy(Int32 DeviceID)
        {
            // Plans are those reached through a group mapped to the device whose CompetenceList
            // entry names one of the device's door numbers, plus those that
            // CompetenceListAuthority assigns to the device. Filtering on DoorList.DeviceID equals
            // filtering on CompetenceListD.DeviceID because the join ties them together. The
            // result has one row per slot, ordered by plan ID.
            string strSql = @"select [Week].WeekID as WeekPlanID,WeekList.WeekDay,
                            WeekList.StartTime as TimeStart,
                            WeekList.EndTime as TimeEnd 
                            from [Week]
                            inner join WeekList on [Week].WeekID=WeekList.WeekID
                            where 
                            [Week].WeekID in(select distinct CompetenceList.WeekID
                            from CompetenceListD
                            inner join CompetenceList on CompetenceListD.CompetenceGroupID=CompetenceList.CompetenceGroupID
                            inner join DoorList on CompetenceListD.DeviceID=DoorList.DeviceID
                            and CompetenceList.ValidDoorNo=DoorList.DoorNo
                            where DoorList.DeviceID=@DeviceID
							Union
							SELECT DISTINCT WeekID from CompetenceListAuthority where DeviceID=@DeviceID
                            )
                            order by [Week].WeekID asc";
            
            return DataBaseCom._db.ExecuteDataTable(strSql, new { DeviceID });
        }

        /// <summary>
        /// 获取是否是系统默认的
        /// </summary>
        /// <returns></returns>
        public int GetIsDefaultByID(int ID)
        {
            // Returns 0 both when no row matches and when any error occurs, so both cases read as
            // a non-default plan.
            try
            {
                int isDefault = 0;
                string strSql = "select IsDefault from Week where WeekID=" + ID + "";
                DataTable dt = DataBaseCom._db.ExecuteDataTable(strSql);
                if (dt.Rows.Count > 0)
                {
                    isDefault = Convert.ToInt32(dt.Rows[0][0]);
                }
                return isDefault;
            }
            catch
            {
                return 0;
            }
        }
    }
}
