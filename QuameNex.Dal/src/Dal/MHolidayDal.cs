/*
 * Repository for m_Holiday rows; InsertH adds one meeting-number and employee-number pair, with
 * both values bound as parameters.
 */
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Dal
{
    public class MHolidayDal : BaseRepository<MHolidayModel>
    {
        public static MHolidayDal Instance { get { return SingletonProvider<MHolidayDal>.Instance; } }

        public int InsertH(string MeetNo, string EmpNo)
        {
            string sql = "insert into m_Holiday(MeetNo,EmpNo) values (@MeetNo,@EmpNo)";

            return DataBaseCom._db.ExecuteNonQuery(sql, new { MeetNo = MeetNo, EmpNo = EmpNo });
        }
    }
}
