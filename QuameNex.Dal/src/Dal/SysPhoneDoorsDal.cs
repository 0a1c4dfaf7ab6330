/*
 * Maps phone numbers to doors: besides the inherited repository members, GetList returns every
 * Sys_PhoneDoors row with its door's name and code as a DataTable.
 */
using QuameNex.Common.Provider;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using QuameNex.Model;
using QuameNex.Common.Data;

namespace QuameNex.Dal

{
    /// <summary>
    /// 电话门禁
    /// </summary>    
    public class SysPhoneDoorsDal : BaseRepository<SysPhoneDoorsModel>
    {
        public static SysPhoneDoorsDal Instance { get { return SingletonProvider<SysPhoneDoorsDal>.Instance; } }
        #region --[ 方法 ]-----------------------
        public DataTable GetList()
        {
            // The left join keeps phone rows whose DoorID has no DoorList match; their DoorName
            // and doorcode come back null.
            string sql = @"select a.id,a.phonenum,b.DoorName,b.doorcode from Sys_PhoneDoors a left join DoorList b on a.DoorID = b.DoorID";
            return DataBaseCom._db.ExecuteDataTable(sql);
        }
        #endregion
    }
}
