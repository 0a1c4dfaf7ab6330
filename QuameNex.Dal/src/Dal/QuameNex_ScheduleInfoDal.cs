/*
 * Builds a readable summary of when a schedule runs. GetPatrolday first calls GetWORD to read the
 * schedule's W_OR_D value. The value "0" selects the weekday flag columns on
 * QuameNex_ScheduleInfo, and any other value concatenates the dates stored in
 * QuameNex_ScheduleDate.
 */
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
namespace QuameNex.Dal
{
    /// <summary>
    /// 巡检计划数据层
    /// </summary>
    public class QuameNex_ScheduleInfoDal : BaseRepository<QuameNex_ScheduleInfoModel>
    {
        #region 属性
        public static QuameNex_ScheduleInfoDal Instance
        {
            get { return SingletonProvider<QuameNex_ScheduleInfoDal>.Instance; }
        }
        #endregion

        #region ExcOper
        /// <summary>
        /// 返回巡检日期
        /// </summary>
        /// <param name="ID">巡检单ID</param>
        /// <returns>巡检日期</returns>
        public string GetPatrolday(string ID)
        {
            // An unknown ID gives an empty W_OR_D, which is not "0". The date branch then runs and
            // returns an empty string.
            string W_OR_D = GetWORD(ID);
            string dateunion = string.Empty;
            string sql = string.Empty;
            if (W_OR_D == "0")
            {
                // Each weekday column equal to '1' adds its label and a space, in Monday-to-Sunday
                // order. For example, MON and FRI set to '1' give two labels.
                sql = @"select (case when Schedule_MON ='1' then  '星期一 ' else '' end)+(case when Schedule_TUE = '1' then  '星期二  ' else '' end) +(case when Schedule_WED = '1' then  '星期三 ' else '' end)+(case when Schedule_THU = '1' then  '星期四 ' else '' end)+(case when Schedule_FRI = '1' then  '星期五 ' else '' end)+(case when Schedule_SAT = '1' then  '星期六 ' else '' end)+(case when Schedule_SUN = '1' then  '星期日 ' else '' end) dateunion from QuameNex_ScheduleInfo where ID = @ID";
            }
            else
            {
                // The variable collects each matching date plus a space across all rows and is
                // selected once. This always yields one row, and the order of the dates is
                // whatever SQL Server returns.
                sql = "declare @date varchar(max) set @date = '' select @date = @date + Schedule_Date + ' ' from QuameNex_ScheduleDate where Schedule_ID = @ID select @date dateunion";
            }
            DataTable OperObj = DataBaseCom._db.ExecuteDataTable(sql, new { ID });
            if (OperObj.Rows.Count > 0)
            {
                dateunion = OperObj.Rows[0][0].ToString();
            }
            return dateunion;
        }
        /// <summary>
        /// 返回排班方式
        /// </summary>
        /// <param name="ID">巡检单ID</param>
        /// <returns>排班方式</returns>
        public string GetWORD(string ID)
        {
            string W_OR_D = string.Empty;
            string cfrom = "select W_OR_D from QuameNex_ScheduleInfo where ID=@ID";
            DataTable stro = DataBaseCom._db.ExecuteDataTable(cfrom, new { ID });
            if (stro.Rows.Count > 0)
            {
                W_OR_D = stro.Rows[0][0].ToString();
            }
            return W_OR_D;
        }
        #endregion
    }
}
