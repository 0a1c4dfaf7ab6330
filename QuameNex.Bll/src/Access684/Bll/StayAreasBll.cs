/*
 * Manages stay areas, the entry and exit readers assigned to each in the StayDoors table, and the
 * records of people staying in them. Uniqueness checks, counts and paging build SQL where
 * fragments that begin with AND and pass them to StayAreasDal. Add and Edit write the area row
 * first, then the StayDoors rows with plain SQL through DataBaseCom._db, using flag 0 for entry
 * and 1 for exit. GetStayRecord pages the V_StayAreaRecord view, adds a computed stay-duration
 * column, then renames the columns to display headings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model.Access684;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// StayAreasBll
    /// </summary>
    public class StayAreasBll
    {
        #region 实例

        public static StayAreasBll Instance { get { return SingletonProvider<StayAreasBll>.Instance; } }

        #endregion

        /// <summary>
        /// 逗留区域是否已编号
        /// </summary>
        /// <param name="mod"></param>
        /// <returns></returns>
        public bool IsAreaNoUsed(StayAreaModel mod)
        {
            // Single quotes are doubled so the number fits in a quoted literal. AreaID != the
            // model's own id keeps an edited area from matching itself. Appending string.Empty
            // turns a null AreaNo into an empty string.
            return StayAreasDal.Instance.GetWhere(string.Format(" AND AreaNo='{0}' AND AreaID!={1}", (mod.AreaNo + string.Empty).Replace("'", "''"), mod.AreaID)).Count() > 0;
        }

        /// <summary>
        /// 逗留区域名称是否已使用
        /// </summary>
        /// <param name="mod"></param>
        /// <returns></returns>
        public bool IsAreaNameUsed(StayAreaModel mod)
        {
            // This is the same check on AreaName, where ?? does the null-to-empty step.
            return StayAreasDal.Instance.GetWhere(string.Format(" AND AreaName='{0}' AND AreaID!={1}", (mod.AreaName ?? string.Empty).Replace("'", "''"), mod.AreaID)).Count() > 0;
        }

        /// <summary>
        /// 获取逗留区域数据
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public List<StayAreaModel> GetWhere(string @where)
        {
            return StayAreasDal.Instance.GetWhere(@where).ToList();
        }

        /// <summary>
        /// 获取某逗留区域的进入读头
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public List<DoorListModel> GetInDoors(int areaID)
        {
            return StayAreasDal.Instance.GetInDoors(areaID);
        }

        /// <summary>
        /// 获取某逗留区域的离开读头
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public List<DoorListModel> GetOutDoors(int areaID)
        {
            return StayAreasDal.Instance.GetOutDoors(areaID);
        }

        /// <summary>
        /// 添加逗留区域
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="inDoorIds"></param>
        /// <param name="outDoorIds"></param>
        /// <returns></returns>
        public int Add(StayAreaModel mod, List<int> inDoorIds, List<int> outDoorIds)
        {
            // The StayDoors rows need the new identity, so they are written only when the insert
            // returns a positive id.
            int res = StayAreasDal.Instance.InsertIdentityBy(mod, "AreaID");
            if (res > 0)
            {
                foreach (int id in inDoorIds)
                {
                    // VALUES is positional: area id, reader id, then the direction flag, which is
                    // 0 for entering here and 1 for leaving below.
                    string sql = string.Format("INSERT INTO StayDoors VALUES({0},{1},0)", res, id);
                    DataBaseCom._db.ExecuteNonQuery(sql);
                }
                foreach (int id in outDoorIds)
                {
                    string sql = string.Format("INSERT INTO StayDoors VALUES({0},{1},1)", res, id);
                    DataBaseCom._db.ExecuteNonQuery(sql);
                }
            }
            return res;
        }

        /// <summary>
        /// 删除逗留区域
        /// </summary>
        /// <param name="id"></param>
        public void Delete(int id)
        {
            // The area row is deleted first, then its doors and stay records through
            // DeleteDoorsAndRecord.
            StayAreasDal.Instance.DeleteWhere(string.Format(" AND AreaID={0}", id));
            StayAreasDal.Instance.DeleteDoorsAndRecord(id);
        }

        /// <summary>
        /// 修改逗留区域
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="inDoorIds"></param>
        /// <param name="outDoorIds"></param>
        public void Edit(StayAreaModel mod, List<int> inDoorIds, List<int> outDoorIds)
        {
            StayAreasDal.Instance.Update(mod, "AreaID", mod.AreaID.ToString());
            // The door set is replaced, not merged. Every StayDoors row of the area is removed and
            // both submitted lists are inserted again, so an empty list leaves that direction with
            // no readers.
            string sql = string.Format("DELETE StayDoors WHERE AreaID={0}", mod.AreaID);
            DataBaseCom._db.ExecuteNonQuery(sql);
            foreach (int id in inDoorIds)
            {
                sql = string.Format("INSERT INTO StayDoors VALUES({0},{1},0)", mod.AreaID, id);
                DataBaseCom._db.ExecuteNonQuery(sql);
            }
            foreach (int id in outDoorIds)
            {
                sql = string.Format("INSERT INTO StayDoors VALUES({0},{1},1)", mod.AreaID, id);
                DataBaseCom._db.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// 获得逗留区域数量
        /// </summary>
        /// <param name="where">查询条件</param>
        /// <returns></returns>
        public int GetCount(string where)
        {
            return StayAreasDal.Instance.CountWhere(where);
        }

        /// <summary>
        /// 获得逗留区域数据
        /// </summary>
        /// <param name="where">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns></returns>
        public DataTable GetPage(string where, int pageIndex, int pageSize)
        {
            return StayAreasDal.Instance.GetPage(where, pageIndex, pageSize);
        }

        /// <summary>
        /// 获取逗留区域的读头
        /// </summary>
        /// <param name="devIDsStr"></param>
        /// <param name="areaId"></param>
        /// <returns></returns>
        public List<DoorListModel> GetDoorsForSelect(string devIDsStr, int areaId)
        {
            return StayAreasDal.Instance.GetDoorsForSelect(devIDsStr, areaId);
        }

        /// <summary>
        /// 获得逗留区域内人数
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public int GetStayPeopleCount(string where)
        {
            return StayAreasDal.Instance.GetStayPeopleCount(where);
        }

        /// <summary>
        ///  获取逗留区域记录
        /// </summary>
        /// <param name="where"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable GetStayRecord(string where, int pageIndex, int pageSize)
        {
            // The where fragment must start with AND because it follows WHERE 1=1; rows come
            // newest entry first by INTime.
            DataTable dt = DataBaseCom._db.GetPageTable(string.Format("SELECT * FROM V_StayAreaRecord WHERE 1=1 {0}", where), pageIndex, pageSize, "INTime", "desc");
            dt.Columns.Add("逗留时长");
            foreach (DataRow row in dt.Rows)
            {
                DateTime dtIn = ConvertHelper.ToDateTime(row["INTime"]);
                DateTime dtOut = ConvertHelper.ToDateTime(row["OutTime"]);
                TimeSpan ts;
                // When there is no leaving time, an entry from today is left blank as still in
                // progress. An older entry is counted until the midnight that ends its entry day,
                // so an entry at 22:30 gives 1:30 and "1小时30分钟".
                if (dtOut == DateTime.MinValue)
                {
                    if (DateTime.Now.Date == dtIn.Date)
                    {
                        continue;
                    }
                    ts = dtIn.Date.AddDays(1) - dtIn;
                }
                else
                {
                    ts = dtOut - dtIn;
                }

                // Parts are appended as day, hour, minute: in at 08:00 and out at 10:15 the next
                // day gives "1天2小时15分钟". Once TotalHours reaches 1 the hour part is written even
                // when it is zero, so 1 day 5 minutes reads "1天0小时5分钟". Under one minute leaves
                // the cell empty.
                if (ts.TotalDays >= 1)
                {
                    row["逗留时长"] = string.Format("{0}天", (int)ts.TotalDays);
                }
                if (ts.TotalHours >= 1)
                {
                    // += concatenates onto the cell's current value, which is DBNull (printed as
                    // empty) when no day part was written.
                    row["逗留时长"] += string.Format("{0}小时", ts.Hours);
                }
                if (ts.Minutes >= 1)
                {
                    row["逗留时长"] += string.Format("{0}分钟", ts.Minutes);
                }
            }
            // The renaming happens after the loop, which reads INTime and OutTime by their raw
            // names; the new names are the display headings.
            dt.Columns["EmpNo"].ColumnName = "人员编号";
            dt.Columns["EmpName"].ColumnName = "姓名";
            dt.Columns["Dptname"].ColumnName = "部门";
            dt.Columns["CardID"].ColumnName = "卡号";
            dt.Columns["AreaName"].ColumnName = "逗留区域名称";
            dt.Columns["InDoorName"].ColumnName = "进入逗留区域读头";
            dt.Columns["INTime"].ColumnName = "进入逗留区域时间";
            dt.Columns["OutDoorName"].ColumnName = "离开逗留区域读头";
            dt.Columns["OutTime"].ColumnName = "离开逗留区域时间";
            return dt;
        }
    }
}
