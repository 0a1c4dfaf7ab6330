/*
 * Maintains CompetenceListD, which ties a permission group (CompetenceGroupDID) and a device to a
 * CompetenceGroupID. It deletes rows by either group ID or by device, reads them per device, and
 * resolves through EmpCompetenceList which devices an employee's cards are assigned to. Write
 * methods return the affected row count from DataBaseCom._db.
 */
using System.Data;
using QuameNex.Access684.Model;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class CompetenceListDDal : QuameNex.Common.Data.BaseRepository<CompetenceListDModel>
    {
        #region 实现单例
        public static CompetenceListDDal Instance
        {
            get { return SingletonProvider<CompetenceListDDal>.Instance; }
        }
        #endregion

        /// <summary>
        /// 更新权限成员的权限组ID
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public int UpdateCompetenceListDTo(CompetenceListDModel entity)
        {
            // The three integer model values are formatted into the text; only the row matching
            // both CompetenceGroupDID and DeviceID gets the new CompetenceGroupID, and 0 is
            // returned when no such row exists.
            string sqlstr = string.Format(@"update CompetenceListD set CompetenceGroupID={0}
                                            where CompetenceGroupDID={1} and DeviceID={2}",
                                            entity.CompetenceGroupID, entity.CompetenceGroupDID, entity.DeviceID);
            return DataBaseCom._db.ExecuteNonQuery(sqlstr);
        }

        /// <summary>
        /// 通过权限组ID删除对应的内容
        /// </summary>
        /// <param name="CompetenceGroupID"></param>
        /// <returns></returns>
        public int DeleteCompetenceListDBy(int CompetenceGroupID)
        {
            string sqlstr = @"delete CompetenceListD where CompetenceGroupID=@CompetenceGroupID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { CompetenceGroupID });
        }

        /// <summary>
        /// Removes every device link of one permission group by CompetenceGroupDID, whereas
        /// DeleteCompetenceListDBy removes by CompetenceGroupID.
        /// </summary>
        public int DeleteCompetenceListDByDID(int CompetenceGroupDID)
        {
            string sqlstr = @"delete CompetenceListD where CompetenceGroupDID=@CompetenceGroupDID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { CompetenceGroupDID });
        }

        /// <summary>
        /// 通过设备ID删除权限
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int DeleteCompetenceListDToDeviceID(int DeviceID)
        {
            string sqlstr = @"delete CompetenceListD where DeviceID=@DeviceID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { DeviceID });
        }

        /// <summary>
        /// 通过设备ID获取权限
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetCompetenceListDByDevID(int DeviceID)
        {
            string sqlstr = @"select * from CompetenceListD where DeviceID=@DeviceID";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID });
        }

        /// <summary>
        /// 人员卡分配到的授权设备
        /// </summary>
        /// <param name="empID"></param>
        /// <returns></returns>
        public DataTable GetCardDevicesByEmpID(int empID)
        {
            // Yields one row per device per card assignment: an employee in two groups that both
            // include a device gets that device twice, once for each matching EmpCompetenceList
            // row.
            string sql = string.Format(@"SELECT CD.DeviceID,EC.CardNo FROM EmpCompetenceList EC 
INNER JOIN CompetenceListD CD ON EC.CompetenceGroupDID=CD.CompetenceGroupDID 
WHERE EC.EmployeeID={0}", empID);
            return DataBaseCom._db.ExecuteDataTable(sql, new { });
        }
    }
}
