/*
 * Queries and maintains door time zone rows. Each row ties a door to a weekday, a start and end
 * time, and a door option. Most reads join DoorList to turn DoorID into a door name or number and
 * to filter by device, so time zones whose door has no DoorList row are left out. The display
 * queries turn weekday and option codes into Chinese labels in SQL, while the device reads return
 * raw codes. GetDoorIDBy maps a device and door number to the DoorID the table is keyed on.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Data;
using System.Linq;

namespace QuameNex.Access684.Dal
{
    public class DoorTimeZoneDal : BaseRepository<DoorTimeZoneModel>
    {
        public static DoorTimeZoneDal Instance
        {
            get
            {
                return SingletonProvider<DoorTimeZoneDal>.Instance;
            }
        }

        /// <summary>
        /// 根据条件查询对应数据
        /// </summary>
        /// <param name="DoorID">门ID</param>
        /// <param name="WeekDay">星期几</param>
        /// <param name="TimeZoneID">主键</param>
        /// <returns></returns>
        public DataTable GetDoorTimeZoneBy(int DoorID, int WeekDay, int TimeZoneID)
        {
            string strSql = string.Empty;
            // WeekDay 7 is labelled Sunday and 1 to 6 are Monday to Saturday. Any other value
            // gives a null WeekDayName, because the CASE has no ELSE. DoorOption 0 reads 常闭
            // (normally closed), 1 reads 常开 (normally open), and any other value reads 未知. The row
            // whose ID equals TimeZoneID is left out.
            strSql = @"select DoorList.DoorName,
                            case DoorTimeZone.WeekDay when 7 then '星期日' when 1 then '星期一' when 2 then '星期二' when 3 then '星期三' when 4 then '星期四' when 5 then '星期五' when 6 then '星期六' end as WeekDayName,
                            DoorTimeZone.TimeZoneStart,
                            DoorTimeZone.TimeZoneEnd,case DoorTimeZone.DoorOption when 0 then '常闭' when 1 then '常开' else '未知' end as DoorOptionName from DoorTimeZone
                            inner join DoorList on DoorTimeZone.DoorID=DoorList.DoorID
                            where DoorTimeZone.DoorID=@DoorID and DoorTimeZone.WeekDay=@WeekDay and TimeZoneID<>@TimeZoneID
                            order by DoorTimeZone.TimeZoneID asc";
            return _db.ExecuteDataTable(strSql, new { DoorID, WeekDay, TimeZoneID });
        }

        //获取设备下已设置的门时间段信息，
        public DataTable GetDeviceDoorTimezone(int deviceid, int weekDay, int timeZoneID, int doorOption)
        {
            // The option is flipped before filtering: 0 becomes 1 and any other value becomes 0.
            // So doorOption 0 lists the device's other time zones on that weekday whose DoorOption
            // is 1, while 1 or 2 lists those with 0.
            doorOption = doorOption == 0 ? 1 : 0;

            string  strSql = @"select DoorList.DoorName,
                            case DoorTimeZone.WeekDay when 7 then '星期日' when 1 then '星期一' when 2 then '星期二' when 3 then '星期三' when 4 then '星期四' when 5 then '星期五' when 6 then '星期六' end as WeekDayName,
                            DoorTimeZone.TimeZoneStart,
                            DoorTimeZone.TimeZoneEnd,case DoorTimeZone.DoorOption when 0 then '常闭' when 1 then '常开' else '未知' end as DoorOptionName from DoorTimeZone
                            inner join DoorList on DoorTimeZone.DoorID=DoorList.DoorID 
                            where DoorList.DeviceID=@DeviceID and DoorTimeZone.WeekDay=@WeekDay and TimeZoneID<>@TimeZoneID and DoorTimeZone.doorOption=@doorOption order by DoorTimeZone.TimeZoneID asc";
            return _db.ExecuteDataTable(strSql, new { DeviceID = deviceid, WeekDay = weekDay, TimeZoneID = timeZoneID, doorOption });
        }

        /// <summary>
        /// 根据DeviceID查找对应数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDoorTimeZoneBy(int DeviceID)
        {
            // Columns are aliased to ReaderID, Weekday, TimeStart and TimeEnd, and rows are
            // ordered by door number. Rows that share a door number have no set order.
            string strSql = @"select DoorList.DoorNo as ReaderID,DoorTimeZone.WeekDay as Weekday,
                            TimeZoneStart as TimeStart,TimeZoneEnd as TimeEnd,DoorOption
                            from DoorTimeZone
                            inner join DoorList on DoorTimeZone.DoorID=DoorList.DoorID
                            where DoorList.DeviceID=@DeviceID
                            order by DoorList.DoorNo asc";
            return _db.ExecuteDataTable(strSql, new { DeviceID });
        }

        /// <summary>
        /// 根据DoorID查找门时间段数据
        /// </summary>
        /// <param name="DoorID"></param>
        /// <returns></returns>
        public DataTable GetDoorTimeZoneByDoorID(int DoorID)
        {
            string strSql = @"select * from DoorTimeZone where DoorID=@DoorID";
            return _db.ExecuteDataTable(strSql, new { DoorID });
        }

        /// <summary>
        /// 根据DeviceID删除对应数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int DeleteDoorTimeZoneToDeviceID(int DeviceID)
        {
            // The device's doors are found through DoorList. This must therefore run before that
            // device's DoorList rows are removed; otherwise the subquery matches nothing and no
            // time zone is deleted.
            string strSql = "delete DoorTimeZone where DoorID in(select DoorID from DoorList where DeviceID=@DeviceID)";
            return _db.ExecuteNonQuery(strSql, new { DeviceID });
        }

        /// <summary>
        /// 根据DeviceID查找对应数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDoorTimeZoneByDevID(int DeviceID)
        {
            // Uses the same join and device filter as GetDoorTimeZoneBy(int), but keeps the
            // table's own column names and has no ORDER BY.
            string strSql = @"select DoorTimeZone.WeekDay,DoorTimeZone.TimeZoneStart,DoorTimeZone.TimeZoneEnd,DoorOption,DoorList.DoorNo
                            From DoorTimeZone
                            inner join DoorList on DoorTimeZone.DoorID=DoorList.DoorID
                            where DoorList.DeviceID=@DeviceID";
            return _db.ExecuteDataTable(strSql, new { DeviceID });
        }

        /// <summary>
        /// 根据设备ID,门号查询门ID
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="DoorNo"></param>
        /// <returns></returns>
        public int GetDoorIDBy(int DeviceID, int DoorNo)
        {
            string strSql = "select DoorID from DoorList where DoorNo=@DoorNo and DeviceID=@DeviceID";
            int result = 0;
            DataTable dt = _db.ExecuteDataTable(strSql, new { DeviceID, DoorNo });
            // Only the first row is read. When no door matches the device and door number, Rows[0]
            // throws instead of yielding a value.
            result = Convert.ToInt32(dt.Rows[0][0]);
            return result;
        }
    }
}
