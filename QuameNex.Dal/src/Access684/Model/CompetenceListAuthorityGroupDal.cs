/*
 * Repository for CompetenceListAuthorityGroup, the permission groups whose door rights sit in
 * CompetenceListAuthority with ObjectID equal to the group Id. It lists normal child groups, and
 * creates single-door groups through a stored procedure and renames them by door name. It detects
 * and deletes overlaps, where a door reached by an employee record's group is also covered by
 * another group named in a list. It also lists the face devices behind a group or a visitor group.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
namespace QuameNex.Access684.Model
{
    public class CompetenceListAuthorityGroupDal : BaseRepository<CompetenceListAuthorityGroupModel>
    {
        #region 实例

        public static CompetenceListAuthorityGroupDal Instance
        {
            get { return SingletonProvider<CompetenceListAuthorityGroupDal>.Instance; }
        }
        #endregion

        /// <summary>
        /// Only groups with IsSingleDoor false are returned, so single-door groups never appear in
        /// this tree.
        /// </summary>
        public IEnumerable<CompetenceListAuthorityGroupModel> GetChildren(int parentid = 0)
        {
            return GetWhere(new { ParentId = parentid, IsSingleDoor = false });
        }

        /// <summary>
        /// doorIDs goes to proc_AddSingleDoorPublicCompetenceGroup as a single parameter, and null
        /// becomes an empty string.
        /// </summary>
        public void AddSingleDoorGroup(string doorIDs, int userID)
        {
            DataBaseCom._db.ExecuteNonQuery(
                @"DECLARE @RC int
EXECUTE @RC = [dbo].[proc_AddSingleDoorPublicCompetenceGroup] 
   @DoorIDs
  ,@UserID",
                new { DoorIDs = doorIDs ?? string.Empty, UserID = userID });
        }

        /// <summary>
        /// Groups are found by the door's current name, so this must run before the door is renamed
        /// in DoorList. Every group carrying that name is renamed.
        /// </summary>
        public void UpdateSingleDoorGroupName(int doorId, string newName)
        {
            DataBaseCom._db.ExecuteNonQuery(
                @"UPDATE CompetenceListAuthorityGroup SET Name=@Name WHERE Name=(SELECT DoorName FROM DoorList WHERE DoorID=@DoorID)",
                new { Name = newName ?? string.Empty, DoorID = doorId });
        }

        /// <summary>
        /// Returns an empty string when no overlap is found. Otherwise it returns a message built
        /// from the first match, naming the held group, the other group and the shared door.
        /// </summary>
        public string GetRepeatedRight(string groupNames, string competenceListAuthorityEmployeeIDs)
        {
            string proc1 = @"CREATE TABLE #Temp(EmpCompId INT);";

            // Finds a normal group held by one of the listed employee records whose device and
            // door number also appear under a different group named in @GroupNames. Both that name
            // and @GroupNames are wrapped in the same quote-comma-quote delimiter, so a name is
            // found only where it stands between such delimiters.
            string sql = string.Format(
                @"SELECT TOP 1 CG.Name,NCG.Name AS NewGroupName,D.DoorName FROM CompetenceListAuthorityRight CR
INNER JOIN CompetenceListAuthorityGroup CG ON CG.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthority C ON C.ObjectID=CG.Id
INNER JOIN CompetenceListAuthority NC ON NC.DeviceID=C.DeviceID AND NC.ValidDoorNo=C.ValidDoorNo AND C.ObjectID!=NC.ObjectID
INNER JOIN CompetenceListAuthorityGroup NCG ON NCG.Id=NC.ObjectID
INNER JOIN DoorList D ON D.DeviceID=C.DeviceID AND D.DoorNo=C.ValidDoorNo
INNER JOIN #Temp T ON T.EmpCompId=CR.EmployeeRightId
WHERE CG.IsSingleDoor=0 AND CHARINDEX(''',''' + NCG.Name + ''',''', ''',''' + @GroupNames + ''',''')>0");

            string[] guids = competenceListAuthorityEmployeeIDs.Split(',');
            var db = DataBaseCom._db as SqlServerDatabase;
            DataTable dt;
            // Creating #Temp, filling it and running the select all share one open connection,
            // because a local temporary table exists only in the session that created it.
            using (var conn = db.GetConnection())
            {
                conn.Open();

                db.ExecuteNonQuery(proc1, conn);

                foreach (var g in guids)
                {
                    // Each item goes through int.Parse, so a non-numeric ID throws before its
                    // insert.
                    var proc2 = string.Format(@"INSERT INTO #Temp VALUES({0});", int.Parse(g));
                    db.ExecuteNonQuery(proc2, conn);
                }

                dt = db.ExecuteDataTable(conn, sql, new { GroupNames = groupNames ?? string.Empty });
            }

            var repeatedMsg = string.Empty;
            // TOP 1 means at most one overlap is reported even when several exist.
            if (dt != null && dt.Rows.Count > 0)
            {
                repeatedMsg = string.Format("权限组 [ {0} , {1} ] 有重复的门点 [ {2} ]",
                    dt.Rows[0]["Name"].ToString(), dt.Rows[0]["NewGroupName"].ToString(),
                    dt.Rows[0]["DoorName"].ToString());
            }

            return repeatedMsg;
        }

        /// <summary>
        /// Deletes this employee record's rights in single-door groups (IsSingleDoor=1) whose door
        /// is also covered by a different group named in groupNames. The name match uses the same
        /// delimiter rule as GetRepeatedRight.
        /// </summary>
        public int DeleteRepeatedSingleDoorRight(string groupNames, int competenceListAuthorityEmployeeID)
        {
            var sql = string.Format(
                @"DELETE CompetenceListAuthorityRight FROM CompetenceListAuthorityRight CR
INNER JOIN CompetenceListAuthorityGroup CG ON CG.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthority C ON C.ObjectID=CG.Id
INNER JOIN CompetenceListAuthority NC ON NC.DeviceID=C.DeviceID AND NC.ValidDoorNo=C.ValidDoorNo AND C.ObjectID!=NC.ObjectID
INNER JOIN CompetenceListAuthorityGroup NCG ON NCG.Id=NC.ObjectID
INNER JOIN DoorList D ON D.DeviceID=C.DeviceID AND D.DoorNo=C.ValidDoorNo
WHERE CR.EmployeeRightId={0} AND CG.IsSingleDoor=1 AND CHARINDEX(''',''' + NCG.Name + ''',''', ''',''' + @GroupNames + ''',''')>0",
                competenceListAuthorityEmployeeID);

            return DataBaseCom._db.ExecuteNonQuery(sql, new { GroupNames = groupNames ?? string.Empty });
        }

        /// <summary>
        /// Returns the distinct face IP and port of the group's doors, with name, type and password
        /// from QuameNex_FaceDevList matched on DevIP. The inner join drops doors whose FaceIP has
        /// no entry there.
        /// </summary>
        public DataTable GetFaceDevicesByGroupId(int groupId)
        {
            var sql = string.Format(
                @"SELECT DISTINCT d.FaceIP,d.FacePort,F.DevName,F.DevType,F.CommunicatePwd FROM CompetenceListAuthorityGroup G
INNER JOIN CompetenceListAuthority C ON C.ObjectID=G.Id
INNER JOIN DoorList D ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN QuameNex_FaceDevList F ON F.DevIP=D.FaceIP
WHERE G.Id={0} AND F.ID IS NOT NULL", groupId);

            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// Same columns as GetFaceDevicesByGroupId, but covering every permission group linked to
        /// the visitor group through Visitor_PublicPermDevPermRelation.
        /// </summary>
        public DataTable GetFaceDevicesByVisitorGroupDId(int groupDId)
        {
            var sql = string.Format(
                @"SELECT DISTINCT d.FaceIP,d.FacePort,F.DevName,F.DevType,F.CommunicatePwd FROM Visitor_PublicPermDevPermRelation R
INNER JOIN CompetenceListAuthority C ON C.ObjectID=R.CompetenceListAuthorityGroupId
INNER JOIN DoorList D ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN QuameNex_FaceDevList F ON F.DevIP=D.FaceIP
WHERE R.CompetenceGroupDId={0} AND F.ID IS NOT NULL", groupDId);

            return DataBaseCom._db.ExecuteDataTable(sql);
        }
    }
}
