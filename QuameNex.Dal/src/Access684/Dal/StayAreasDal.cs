/*
 * Repository for StayAreas and their StayDoors, where IOFlag 0 marks an entry door and 1 an exit
 * door. GetPage returns a paged table of areas with both door sets joined into comma-separated
 * names. GetDoorsForSelect lists doors not yet bound to another area. DeleteDoorsAndRecord clears
 * an area's doors and StayIORecord rows, and GetStayPeopleCount counts distinct employees in
 * StayIORecord.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model.Access684;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuameNex.Access684.Dal
{
    public class StayAreasDal : BaseRepository<StayAreaModel>
    {
        #region 实例

        public static StayAreasDal Instance
        {
            get { return SingletonProvider<StayAreasDal>.Instance; }
        }
        #endregion

        /// <summary>
        /// 获取区域进去门
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public List<DoorListModel> GetInDoors(int areaID)
        {
            var sql = string.Format(@"SELECT D.DoorID,D.DoorName FROM StayDoors S INNER JOIN DoorList D ON D.DoorID=S.DoorID WHERE IOFlag=0 AND S.AreaID={0}", areaID);
            return DataBaseCom._db.ExecuteReader<DoorListModel>(sql, null).ToList();
        }

        /// <summary>
        /// 获取区域出去门
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public List<DoorListModel> GetOutDoors(int areaID)
        {
            var sql = string.Format(@"SELECT D.DoorID,D.DoorName FROM StayDoors S INNER JOIN DoorList D ON D.DoorID=S.DoorID WHERE IOFlag=1 AND S.AreaID={0}", areaID);
            return DataBaseCom._db.ExecuteReader<DoorListModel>(sql, null).ToList();
        }

        /// <summary>
        /// The where argument is appended as raw text after WHERE 1=1, so it must begin with AND.
        /// Rows are always ordered by AreaID descending, and page p of size s covers rows (p-1)*s+1
        /// to p*s.
        /// </summary>
        public DataTable GetPage(string where, int pageIndex, int pageSize)
        {
            // Each subquery concatenates ',' + DoorName over the area's doors with FOR XML
            // PATH(''), and STUFF removes the leading comma. Doors A and B give 'A,B', while an
            // area with no doors gets NULL.
            var tbl = string.Format(
  @"(SELECT SA.*,
(select stuff((select ','+ D.DoorName from StayDoors SD INNER JOIN DoorList D ON D.DoorID=SD.DoorID WHERE SD.AreaID=SA.AreaID AND SD.IOFlag=0 for xml path('')),1,1,'')) InDoorNames,
(select stuff((select ','+ D.DoorName from StayDoors SD INNER JOIN DoorList D ON D.DoorID=SD.DoorID WHERE SD.AreaID=SA.AreaID AND SD.IOFlag=1 for xml path('')),1,1,'')) OutDoorNames
FROM StayAreas SA WHERE 1=1 {0})a", where);

            var sql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ",
                     tbl, pageIndex, pageSize, "a.AreaID", "Desc");

            return DataBaseCom._db.ExecuteDataTable(sql, null);
        }

        public void DeleteDoorsAndRecord(int areaID)
        {
            // Both deletes run in one batch, and the StayAreas row itself is left in place.
            string sql = string.Format(@"DELETE StayDoors WHERE AreaID={0}; DELETE StayIORecord WHERE AreaID={1}", areaID, areaID);
            DataBaseCom._db.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// devIDsStr is a comma-separated list of device IDs. Each item goes through int.Parse,
        /// which throws FormatException on an empty or non-numeric item. The join condition
        /// SD.AreaID!=areaId finds doors bound to some other area, and SD.DoorID IS NULL keeps
        /// doors that are unbound or bound to this area, so editing an area still offers its own
        /// doors.
        /// </summary>
        public List<DoorListModel> GetDoorsForSelect(string devIDsStr, int areaId)
        {
            var sql = string.Format(
                @"SELECT D.DoorID,D.DoorName,D.DeviceID FROM DoorList D
LEFT JOIN StayDoors SD ON D.DoorID = SD.DoorID AND SD.AreaID!={0}
WHERE SD.DoorID IS NULL AND D.DeviceID IN ({1})",
                areaId, string.Join(",", devIDsStr.Split(',').Select(s => int.Parse(s).ToString())));

            return DataBaseCom._db.ExecuteReader<DoorListModel>(sql, null).ToList();
        }

        /// <summary>
        /// The where argument must start with AND. DISTINCT EmpID makes an employee with several
        /// records count once.
        /// </summary>
        public int GetStayPeopleCount(string where)
        {
            var sql = string.Format(@"SELECT COUNT(1) FROM (SELECT DISTINCT EmpID FROM StayIORecord WHERE 1=1 {0}) A", where);
            return (int)DataBaseCom._db.ExecuteScalar(sql, null);
        }
    }
}
