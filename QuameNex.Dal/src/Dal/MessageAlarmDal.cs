/*
 * Holds two repositories. MReasonsDal reads, checks, updates and inserts m_Reasons rows keyed by
 * MeetNo and Empno, always through bound parameters; MEmployeeDal adds only its Instance accessor.
 * IsExists tells whether a pair already has a row, so either UpdateOrderData, which changes
 * nothing when no row matches, or InsertNo can be chosen.
 */
using QuameNex.Common.Data;
using QuameNex.Model;
using System.Linq;

namespace QuameNex.Dal
{
    public class MReasonsDal : BaseRepository<MReasonsModel>
    {
        public static MReasonsDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<MReasonsDal>.Instance; }
        }

        /// <summary>
        /// 根据会议编号 员工编号获取原因内容
        /// </summary>
        /// <param name="MeetNo"></param>
        /// <param name="Empno"></param>
        /// <returns></returns>
        public string GetReasonByWhere(string MeetNo, string Empno)
        {
            string sqlstr = "select reason from m_Reasons where MeetNo=@MeetNo and Empno=@Empno";
            // Both key values must match for the reason to be found.
            return DataBaseCom._db.ExecuteFiledValue(sqlstr, new { MeetNo = MeetNo, Empno = Empno });
        }
        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="MeetNo"></param>
        /// <param name="Empno"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public int UpdateOrderData( string MeetNo, string Empno, string reason)
        {

            string sqlstr = "update m_Reasons set reason=@reason where MeetNo=@MeetNo and Empno=@Empno";
            // Returns the count from ExecuteNonQuery; when no row has this MeetNo and Empno,
            // nothing is updated.
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { reason = reason, MeetNo = MeetNo, Empno = Empno });
        }

        public bool IsExists(string MeetNo,string Empno)
        {
            string sql = "select count(*) from m_Reasons where MeetNo=@MeetNo and Empno=@Empno";
            // Any count above zero means the pair exists; the scalar is converted with 0 as the
            // fallback.
            return QuameNex.Common.ConvertHelper.ToInt32(DataBaseCom._db.ExecuteScalar(sql, new { MeetNo = MeetNo, Empno = Empno }), 0) > 0;
        }


        public int InsertNo(string MeetNo, string EmpNo, string Reason, string Status)
        {
            string sqlstr = "insert into m_Reasons(MeetNo,EmpNo,Reason,Status) values (@MeetNo,@EmpNo,@Reason,@Status)";
            // Status is stored as given, and no check for an existing row with the same pair is
            // made first.
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { MeetNo = MeetNo, EmpNo = EmpNo, Reason = Reason, Status = Status });
        }


    }

    public class MEmployeeDal : BaseRepository<MEmployeeModel>
    {
        public static MEmployeeDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<MEmployeeDal>.Instance; }
        }

      
    }



}
