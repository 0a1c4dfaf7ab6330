/*
 * Reads map nodes from EmapTreeCai, either all children of a parent or only those a role was
 * granted through Sys_Roles_Map, and looks up a role's RoleOperatorID. GetMapTreegridData
 * serializes the unfiltered children of parent 0 to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Dal.TreeModel;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// AreaMapListModel DAL类
    /// </summary>
    public class AreaMapListDal : BaseRepository<AreaMapListModel>
    {
        #region boilerplate

        public static AreaMapListDal Instance { get => SingletonProvider<AreaMapListDal>.Instance; }

        #endregion

        /// <summary>
        /// 根据角色获取子节点，当角色为超户时，获取区域列表的子节点；否站，根据分配的map权限，获得该节点下的子权限。
        /// </summary>
        /// <returns>列表集合，不返回NULL</returns>
        public IEnumerable<AreaMapListModel> GetChildren(int RoleID,int MapparentID)
        {
            // The inner join with Sys_Roles_Map drops every child map the role was not granted, so
            // a role with no grants gets an empty list.
            string sql = @"select EmapTreeCai.* from EmapTreeCai
                            inner join Sys_Roles_Map on EmapTreeCai.MapID=Sys_Roles_Map.MapID
                            where Sys_Roles_Map.RoleID=@RoleID and EmapTreeCai.MapparentID=@MapparentID";

            return GetList(sql, new { @RoleID = RoleID, @MapparentID = MapparentID });
        }

        /// <summary>
        /// 获取子节点数据
        /// </summary>
        /// <returns>列表集合，不返回NULL</returns>
        public IEnumerable<AreaMapListModel> GetChildren(int parentid=0)
        {
            // Performs the same parent lookup with no role check; the default parent is 0.
            return GetWhere(string.Format(" AND MapparentID={0}", parentid));
        }

        /// <summary>
        /// 该方法应由权限管理功放调用
        /// </summary>
        public int GetRoleOperatorID(int RoleID)
        {
            int operatorId = 0;
            string sql = @"select RoleOperatorID from Sys_Roles where KeyId=@RoleID";
            System.Data.DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { @RoleID = RoleID });
            // When no Sys_Roles row matches the ID, the method returns 0 instead of reading a
            // missing row.
            if (dt.Rows.Count > 0)
            {
                operatorId = Convert.ToInt32(dt.Rows[0]["RoleOperatorID"]);
            }
            return operatorId;
        }

        public string GetMapTreegridData()
        {
            return JSONhelper.ToJson(AreaMapListDal.Instance.GetChildren(0));
        }
    }
}
