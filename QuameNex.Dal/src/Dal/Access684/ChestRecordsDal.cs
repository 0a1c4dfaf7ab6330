/*
 * Finds the newest chest record for a device serial number and door, and updates a record's out
 * time, timeout and status by its ChestID.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Linq;
using QuameNex.Model;
using System.Data;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// ChestRecordsDal DAL类
    /// </summary>
    public class ChestRecordsDal : BaseRepository<ChestRecordsModel>
    {
        #region boilerplate

        public static ChestRecordsDal Instance { get => SingletonProvider<ChestRecordsDal>.Instance; }

        #endregion

        public DataTable GetDeviceInfoBy(string SN, string ReaderID)
        {
            // Ordering by ChestID descending with top 1 keeps only the highest ChestID for that
            // device and door. If there is none, the table is empty.
            string sql = @" select top 1 ChestID,INTime from ChestRecords  
                                where DeviceSerialNumber = @SN
                                and DoorNo = @ReaderID
                                order by ChestID desc";
            return DataBaseCom._db.ExecuteDataTable(sql, new { @ReaderID = ReaderID, @SN = SN });
        }

        public int UpdateChest(int ChestID, string OutTime, string TimeOut)
        {
            // Besides the two times, every call sets DealStatus to the fixed text and IsEnd to 0.
            // The return value is the number of rows affected.
            string sql = @"update ChestRecords  set DealStatus='中心处理',IsEnd = 0,OutTime=@OutTime,TimeOut=@TimeOut where ChestID =@ChestID";
            return Common.Data.DataBaseCom._db.ExecuteNonQuery(sql, new { @OutTime = OutTime, @TimeOut = TimeOut, @ChestID = ChestID });
        }
    }
}
