/*
 * Manages permission groups identified by CompetenceGroupDID. It cascades a group's removal into
 * CompetenceList, CompetenceGroup and Department, and checks whether any department still uses a
 * group. It also lists the access devices and face-device settings a group reaches through
 * CompetenceListD. Integer IDs are either bound as parameters or formatted into the SQL text.
 */
using System.Data;
using QuameNex.Access684.Model;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class CompetenceGroupDDal : QuameNex.Common.Data.BaseRepository<CompetenceGroupDModel>
    {
        #region 实现单例
        public static CompetenceGroupDDal Instance
        {
            get { return SingletonProvider<CompetenceGroupDDal>.Instance; }
        }
        #endregion

        /// <summary>
        /// 通过权限组DID组内删除并处理其他关联表的操作
        /// </summary>
        /// <param name="competenceGroupDID"></param>
        /// <returns></returns>
        public bool DeleteByGruopId(int competenceGroupDID)
        {
            // Three statements run in one batch: first the CompetenceList and CompetenceGroup rows
            // of each CompetenceGroupID linked to the group in CompetenceListD are deleted, then
            // departments pointing at the group are reset to 0. CompetenceListD itself is left in
            // place, so both subqueries see the same set of IDs.
            string sqlstr = @"delete CompetenceList where CompetenceGroupID in(
                            select CompetenceGroupID from CompetenceListD where  CompetenceGroupDID=@CompetenceGroupDID);

                            delete CompetenceGroup where CompetenceGroupID in(
                            select CompetenceGroupID from CompetenceListD where  CompetenceGroupDID=@CompetenceGroupDID)

UPDATE Department SET CompetenceGroupDID=0 WHERE CompetenceGroupDID=@CompetenceGroupDID";

            // True when the affected-row count reported for the whole batch is above zero.
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { CompetenceGroupDID = competenceGroupDID }) > 0;
        }

        /// <summary>
        /// 权限组是否使用
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public bool IsUsedByDepartment(int groupID)
        {
            string sql = string.Format("SELECT COUNT(1) FROM Department WHERE CompetenceGroupDID={0}", groupID);
            // COUNT(1) always returns one row, so the scalar is never null and is cast straight to
            // int.
            return (int)DataBaseCom._db.ExecuteScalar(sql) > 0;
        }

        /// <summary>
        /// 通过权限组ID获取门禁按钮设备
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public DataTable GetAccessDevices(int groupID)
        {
            // DISTINCT collapses repeated device entries of the group into one row per device.
            string sqlstr = string.Format(@"SELECT DISTINCT CD.DeviceID,D.DeviceSerialNumber FROM CompetenceListD CD
INNER JOIN DeviceList D ON CD.DeviceID=D.DeviceID
WHERE CD.CompetenceGroupDID={0}", groupID);
            return DataBaseCom._db.ExecuteDataTable(sqlstr);
        }

        /// <summary>
        /// 通过权限组ID获取人脸设备配置参数
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public DataTable GetFaceDevicesByGroupId(int groupId)
        {
            // Walks from the group to its CompetenceGroupIDs, then to their CompetenceList rows,
            // then to doors matched by device and door number, keeping only doors whose FaceIP
            // equals a face device's DevIP.
            string sqlstr = string.Format(@"select d.FaceIP,d.FacePort,F.DevType,F.DevName,F.CommunicatePwd from DoorList d 
INNER JOIN QuameNex_FaceDevList F ON F.DevIP = D.FaceIP
inner join(select ValidDoorNo, DeviceID from CompetenceList
            where CompetenceGroupID in (select CompetenceGroupID from CompetenceListD where CompetenceGroupDID = {0})) c
on d.DoorNo = c.ValidDoorNo and d.DeviceID = c.DeviceID
where d.FaceIP is not null", groupId);
            return DataBaseCom._db.ExecuteDataTable(sqlstr);
        }
    }
}
