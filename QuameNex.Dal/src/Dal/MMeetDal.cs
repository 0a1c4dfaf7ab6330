/*
 * Queries and numbers m_Meet meeting rows. The list methods return DataTables ordered by MeetNo.
 * GetMeets finds meetings at one reader that overlap a time window, and GetMaxMeetNo produces the
 * next seven-digit meeting number. Exceptions caught in the list methods are rethrown to the
 * caller.
 */
using System;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Model;
using System.Data;
using QuameNex.Common;

namespace QuameNex.Dal
{
    public class MMeetDal : BaseRepository<MMeetModel>
    {
        public static MMeetDal Instance { get { return SingletonProvider<MMeetDal>.Instance; } }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetList()
        {
            try
            {
                string sql = "select a.MeetID,a.MeetNo,a.MeetTitle,a.Talker,a.Addr,a.StartTime,a.EndTime,a.CtrlID,a.Readerno,a.Readername,a.Remarks as MRemarks from m_Meet a ORDER BY a.MeetNo ";
                return DataBaseCom._db.ExecuteDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获得数据列表(带条件)
        /// </summary>
        /// <returns></returns>
        public DataTable GetList(string strWhere)
        {
            try
            {
                // strWhere follows "where 1=1 ", so pass an AND fragment; Remarks comes back
                // aliased as MRemarks.
                string sql = "select a.MeetID,a.MeetNo,a.MeetTitle,a.Talker,a.Addr,a.StartTime,a.EndTime,a.CtrlID,a.Readerno,a.Readername,a.Remarks as MRemarks from m_Meet a where 1=1 " + strWhere + " ORDER BY a.MeetNo ";
                return DataBaseCom._db.ExecuteDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获得数据列表(时间计算用)
        /// </summary>
        /// <returns></returns>
        public DataTable GetMeets(string dBeforeTime, string dEndTime, string dstarttime, string readername, string strWhere)
        {
            try
            {
                // A meeting matches if it starts between BeforeTime and EndTime, ends between
                // StartTime and EndTime, or spans the whole StartTime to EndTime range, and it
                // must have the same reader name. strWhere is appended with no space, so it must
                // start with one.
                string sql = "select * from m_Meet where ((starttime>=@BeforeTime and starttime<=@EndTime) or (endtime>=@StartTime and endtime<=@EndTime)or (starttime<=@StartTime and endtime>=@EndTime)) and readername=@ReaderName" + strWhere;
                return DataBaseCom._db.ExecuteDataTable(sql, new { BeforeTime = dBeforeTime, EndTime = dEndTime, StartTime = dstarttime, ReaderName = readername });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GetMaxMeetNo()
        {
            string sql = "select MAX(MeetNo) from m_Meet";
            // Takes MAX over MeetNo, adds one and zero-pads the result to seven digits. For
            // example, 0000041 gives 0000042, and an empty table falls back to 0 and gives
            // 0000001.
            return (PublicMethod.GetInt(DataBaseCom._db.ExecuteFiledValue(sql), 0) + 1).ToString().PadLeft(7, '0');
        }

        /// <summary>
        /// 获得数据列表(开始时间计算用)
        /// </summary>
        /// <returns></returns>
        public DataTable GetStartTime(string starttime, string Meetno)
        {
            // Returns start times at or after the given time, excluding the given meeting itself.
            string sql = "Select starttime from M_Meet where starttime>=@StartTime and Meetno!=@MeetNo";
            return DataBaseCom._db.ExecuteDataTable(sql, new { StartTime = starttime, MeetNo = Meetno });
        }


    }
}
