/*
 * Reads visitor permission data per device: which visitor cards a device must accept, which
 * permission groups are linked to a device, and a visitor's hidden temporary permission group and
 * its devices. Every query joins VisitorCompetenceList to CompetenceListD or CompetenceGroupD on
 * CompetenceGroupDID and runs through DataBaseCom._db.
 */
using QuameNex.Common.Provider;
using System.Data;
using System;
using System.Linq;
using System.Data.SqlClient;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Model.Visitor;

namespace QuameNex.Dal

{
    /// <summary>
    /// 访客权限组
    /// </summary>    
    public class VisitorCompetenceListDal : BaseRepository<VisitorCompetenceListModel>
    {
        #region ---[ 静态 ]-----------------------

        public static VisitorCompetenceListDal Instance { get { return SingletonProvider<VisitorCompetenceListDal>.Instance; } }

        #endregion

        #region---查询
        /// <summary>
        /// 获取访客权限组信息，记录的状态根据DeviceID和UserState(0:访客,1:员工访客)
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="userState">0:访客,1:员工访客</param>
        public DataTable GetVisitorCompetenceListBy(int DeviceID, int userState)
        {
            string strwrite = string.Empty;

            // userState 0 keeps visitors with UserState 0 whose T_Employee ReturnDate is null, and
            // 1 keeps UserState 1. Any other value adds no filter, so both kinds are returned.
            if (userState == 0)//访客
            {
                strwrite = " AND C.UserState=0 AND T.ReturnDate IS NULL";
            }
            else if (userState == 1)//员工访客
            {
                strwrite = " AND C.UserState=1";
            }
            // Columns are aliased to CardID, Passwd, PermID and Name, a null Arming becomes 0, and
            // rows with an empty CardNo are left out. For example, DeviceID 3 with userState 1
            // returns the UserState 1 cards in groups that list device 3.
            string sql = string.Format(@"select C.CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,
                            C.ValidTimes,ValidPeriodEnd,OpenDoorTime,CompetenceListD.CompetenceGroupDID as PermID,T.EmpName as Name                                                        
                            from VisitorCompetenceList C
							INNER JOIN T_Employee T ON T.EmpID=C.EmployeeID
                            inner join CompetenceListD on C.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CompetenceListD.DeviceID=@DeviceID  and C.CardNo <>'' {0}", strwrite);

            return DataBaseCom._db.ExecuteDataTable(sql, new { DeviceID });
        }

        public DataTable GetVisitorCompetenceListByToPermID(int DeviceID)
        {
            // Returns each CompetenceGroupDID that both has visitor rows and is linked to
            // DeviceID, once only; DISTINCT and GROUP BY each collapse the duplicates.
            string sql = string.Format(@"select distinct CompetenceListD.CompetenceGroupDID as PermID 
                            from VisitorCompetenceList
                            inner join CompetenceListD on VisitorCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CompetenceListD.DeviceID=@DeviceID
                            group by CompetenceListD.CompetenceGroupDID");
            return DataBaseCom._db.ExecuteDataTable(sql, new { DeviceID });
        }

        /// <summary>
        /// 访客有临时权限的设备ID
        /// </summary>
        /// <param name="visitorID">访客ID</param>
        /// <returns></returns>
        public DataTable GetVisitorTempPermDeviceIDs(int visitorID)
        {
            // visitorID is written into the SQL text by string.Format. Only hidden groups
            // (IsHidden=1) whose Remark is 临时权限组, meaning temporary permission group, are counted,
            // and each device appears once.
            string sql = string.Format(@"select DISTINCT CD.DeviceID
                            from VisitorCompetenceList C
                            inner join CompetenceListD CD on C.CompetenceGroupDID=CD.CompetenceGroupDID
							INNER JOIN CompetenceGroupD CG on C.CompetenceGroupDID=CG.CompetenceGroupDID
                            where C.EmployeeID={0} AND CG.IsHidden=1 AND CG.Remark='临时权限组'", visitorID);

            return DataBaseCom._db.ExecuteDataTable(sql, new { visitorID });
        }
        /// <summary>
        /// 访客临时权限组id:查询不到为0
        /// </summary>
        /// <param name="visitorID">访客ID</param>
        /// <returns></returns>
        public int GetVisitorTempPermID(int visitorID)
        {
            string sql = string.Format(@"SELECT CD.CompetenceGroupDID
                            from VisitorCompetenceList C
                            INNER JOIN CompetenceGroupD CD on C.CompetenceGroupDID=CD.CompetenceGroupDID						
                            where C.EmployeeID={0} AND CD.IsHidden=1 AND CD.Remark='临时权限组'", visitorID);

            // ExecuteScalar's value, the first column of the first row, is the group ID. Null or
            // DBNull gives 0, and the unboxing cast requires the column to come back as an int.
            object obj = DataBaseCom._db.ExecuteScalar(sql, new { visitorID });
            if (obj != null && obj != DBNull.Value)
                return (int)obj;
            else
                return 0;
        }
        #endregion

    }
}
