/*
 * Reads and writes role data for the data layer through the shared DataBaseCom._db helper: the
 * role hierarchy, a role's navigation buttons, its default flag, its department, area and map
 * links, and its monitor settings. Link ids go in and come out as comma-separated strings, so a
 * GetXxxIDs result can be fed straight back to the matching SetXxx method. The Set methods only
 * insert rows, so existing links stay unless the matching Clear method runs first. Each method
 * runs on its own, with no state kept in the class.
 */
using System;
using System.Linq;
using System.Text;
using QuameNex.Dal;
using QuameNex.Model;
using System.Data.SqlClient;
using System.Data;
using QuameNex.Common.Provider;
using QuameNex.Common;
using QuameNex.Common.Data;



namespace QuameNex.Dal
{
    /// <summary>
    /// 角色
    /// </summary>    
    public class RoleDal : BaseRepository<Role>
    {
        /// <summary>
        /// Shared instance taken from SingletonProvider, so callers use RoleDal.Instance rather
        /// than creating their own.
        /// </summary>
        public static RoleDal Instance { get { return SingletonProvider<RoleDal>.Instance; } }

        #region --[ 方法 ]-----------------------
        public BindingCollection.BindingCollection<RoleEntity> GetRoles(int RoleID)
        {
            // With RoleID 0 the anchor of the recursive query takes every role, recursion adds
            // each role again under its parents, and DISTINCT folds the repeats back to one row
            // per role. The left join adds the parent's name as RoleOperatorName, which is null
            // for a role without a parent.
            string sql = string.Format(@"with temp_role(KeyId,RoleOperatorID,RoleName,IsDefault,Remark,Sortnum) 
                                                as
                                                (
                                                (select r.KeyId,r.RoleOperatorID,r.RoleName,r.IsDefault,r.Remark,r.Sortnum from Sys_Roles r) 
                                                union all 
                                                (select cc.KeyId,cc.RoleOperatorID,cc.RoleName,cc.IsDefault,cc.Remark,cc.Sortnum from Sys_Roles cc,temp_role p where p.KeyId = cc.RoleOperatorID )
                                                ) 

                                                select distinct temp_role.*,Sys_Roles.RoleName as RoleOperatorName from temp_role
                                                left join Sys_Roles on temp_role.RoleOperatorID=Sys_Roles.KeyId 
                                                order by temp_role.KeyId desc;");
            // A non-zero RoleID anchors on that role alone and walks down through RoleOperatorID
            // to every descendant. The role itself is then dropped, so for role 5 with child 8 and
            // grandchild 12 the rows are 12 and 8, ordered by KeyId descending.
            if (RoleID != 0)
                sql = string.Format(@"with temp_role(KeyId,RoleOperatorID,RoleName,IsDefault,Remark,Sortnum) 
                                                as
                                                (
                                                (select r.KeyId,r.RoleOperatorID,r.RoleName,r.IsDefault,r.Remark,r.Sortnum from Sys_Roles r where KeyId={0}) 
                                                union all 
                                                (select cc.KeyId,cc.RoleOperatorID,cc.RoleName,cc.IsDefault,cc.Remark,cc.Sortnum from Sys_Roles cc,temp_role p where p.KeyId = cc.RoleOperatorID )
                                                ) 

                                                select distinct temp_role.*,Sys_Roles.RoleName as RoleOperatorName from temp_role
                                                left join Sys_Roles on temp_role.RoleOperatorID=Sys_Roles.KeyId
                                                where temp_role.KeyId!={0}
                                                order by temp_role.KeyId desc;", RoleID);
            RoleEntity bind = new RoleEntity();
            // The reader rows are mapped to RoleEntity and wrapped in a binding collection, with
            // bind passed as the item template.
            return DataTableHelper.ToBind<RoleEntity>(DataBaseCom._db.ExecuteReader<RoleEntity>(sql), bind);
        }

        /// <summary>
        /// 根据角色ID获得导航按钮
        /// </summary>
        public DataTable GetNavBtnsBy(params int[] roleid)
        {
            // Joins the ids into an IN list, for example {2, 9} becomes "2,9". TrimEnd removes the
            // comma left after the last id.
            string arys = roleid.Aggregate("", (current, i) => current + (i.ToString() + ",")).TrimEnd(',');

            // Each row is a role-button link plus that button's ButtonTag. A button granted to
            // several of the given roles appears once per role.
            string sql = "select a.*,b.ButtonTag from sys_roleNavBtns a join sys_buttons b on a.btnid=b.keyid where a.roleid in (" + arys + ")";

            return  DataBaseCom._db.ExecuteDataTable(sql);
        }

        public int SetDefaultRole(int roleid)
        {
            // Clears the flag on every role first, so at most one role stays default after the
            // next update. Doing these in the other order would wipe the new default.
            DataBaseCom._db.ExecuteNonQuery("update sys_roles set isdefault=0");            
            // The returned count comes from this update only. If roleid matches no row, no role is
            // left as default.
            return DataBaseCom._db.ExecuteNonQuery("update sys_roles set isdefault=1 where keyid=@keyid", new { keyid = roleid });
        }

        /// <summary>
        /// 根据ID清除区域定义
        /// </summary>
        /// <param name="roleid"></param>
        /// <returns></returns>
        public int ClearAreasBy(int roleid)
        {
            string sql = "delete Sys_Roles_Area where RoleID=@RoleId";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { RoleId = roleid });
        }

        public int ClearMapsBy(int roleid)
        {
            string sql = "delete Sys_Roles_Map where RoleID=@RoleId";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { RoleId = roleid });
        }

        /// <summary>
        /// 根据ID清除部门定义
        /// </summary>
        public int ClearDepartmentsBy( int roleid)
        {            
            string sql = "delete Sys_Roles_Departments where roleid=@RoleId";            
            return DataBaseCom._db.ExecuteNonQuery(sql, new { RoleId = roleid });
        }

        /// <summary>
        /// 插入部门权限
        /// </summary>
        /// <param name="roleid"></param>
        /// <param name="deps"></param>
        /// <returns></returns>
        public int SetDepartments(int roleid,string deps)
        {
            // Null or empty input inserts nothing and returns 0. Existing department rows are not
            // touched.
            if (string.IsNullOrEmpty(deps)) return 0;
                
            string[] c = deps.Split(',');
            const string sql = "insert into Sys_Roles_Departments (roleid,depid) values({0},{1}) ";
            StringBuilder sb = new StringBuilder();
            foreach (string s in c)
            {
                long id;
                // Entries that do not parse as a number are skipped. For roleid 5 and "3, x,7"
                // only (5,3) and (5,7) are inserted. Repeated ids are inserted again.
                if (!long.TryParse(s.Trim(), out id)) continue;
                sb.AppendFormat(sql, roleid, id);
                sb.AppendLine();
            }
            
            // Every entry was skipped, so nothing is sent to the database.
            if (sb.Length <= 0) return 0;
            // All inserts go in one batch, one statement per line.
            return DataBaseCom._db.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// 根据角色ID得到换分的部门编码
        /// </summary>
        public string GetDepIDs(int roleid)
        {
            string dep = "";
            DataTable dt = DataBaseCom._db.ExecuteDataTable("select depid from Sys_Roles_Departments where roleid=@RoleID", new { RoleID = roleid });
            foreach (DataRow dr in dt.Rows)
            {
                // Builds "3,7," from two rows; the trim below leaves "3,7", and no rows give "".
                dep += dr[0] + ",";
            }
            return dep.TrimEnd(',');
        }

        public string GetRoleIDs(string roleNames)
        {
            string rids = "";
            // ToNameList throws ArgumentException before any query runs when roleNames is empty or
            // malformed. Names that match no role are simply absent from the result.
            DataTable dt = DataBaseCom._db.ExecuteDataTable( string.Format("select KeyId from Sys_Roles where RoleName in ({0})", ToNameList(roleNames)));
            foreach (DataRow dr in dt.Rows)
            {
                rids += dr[0] + ",";
            }
            return rids.TrimEnd(',');
        }

        /// <summary>
        /// 将以逗号分隔的角色名称字符串常量列表重新组成SQL字符串常量列表
        /// </summary>
        internal static string ToNameList(string roleNames)
        {
            // Parses a list of SQL-style quoted names and rebuilds it as N-quoted literals. For "
            // 'Admin' , N'O''Brien' " the result is "N'Admin',N'O''Brien'".
            if (string.IsNullOrEmpty(roleNames)) throw new ArgumentException("roleNames");
            StringBuilder list = new StringBuilder();
            int i = 0, n = roleNames.Length;
            while (true)
            {
                while (i < n && char.IsWhiteSpace(roleNames[i])) i++;
                // An N or n prefix directly before the quote is accepted and skipped. It is always
                // written back as N.
                if (i + 1 < n && (roleNames[i] == 'N' || roleNames[i] == 'n') && roleNames[i + 1] == '\'') i++;
                // Every name must start with a quote, so a bare word or a trailing comma such as
                // "'a'," throws here.
                if (i >= n || roleNames[i] != '\'') throw new ArgumentException("roleNames");
                i++;
                StringBuilder name = new StringBuilder();
                while (true)
                {
                    // Input that ends before a closing quote throws.
                    if (i >= n) throw new ArgumentException("roleNames");
                    if (roleNames[i] == '\'')
                    {
                        // A doubled quote inside a name stands for one literal quote and does not
                        // end the name.
                        if (i + 1 < n && roleNames[i + 1] == '\'') { name.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    name.Append(roleNames[i++]);
                }
                if (list.Length > 0) list.Append(',');
                // Quotes inside the name are doubled again, so each name comes out as one complete
                // literal.
                list.Append("N'").Append(name.ToString().Replace("'", "''")).Append('\'');
                while (i < n && char.IsWhiteSpace(roleNames[i])) i++;
                if (i >= n) break;
                // After a name only whitespace and then a comma or the end may follow. Anything
                // else throws.
                if (roleNames[i] != ',') throw new ArgumentException("roleNames");
                i++;
            }
            return list.ToString();
        }

        /// <summary>
        /// 插入区域定义
        /// </summary>
        public int SetAreas(int roleid, string areas)
        {
            // Same pattern as SetDepartments: empty input returns 0, unparsable entries are
            // skipped, and all inserts run in one batch.
            if (string.IsNullOrEmpty(areas)) return 0;

            string[] strAreas = areas.Split(',');
            const string sql = "insert into Sys_Roles_Area(RoleID,AreaID) values({0},{1}) ";
            StringBuilder sb = new StringBuilder();
            foreach (string s in strAreas)
            {
                long id;
                if (!long.TryParse(s.Trim(), out id)) continue;
                sb.AppendFormat(sql, roleid, id);
                sb.AppendLine();
            }

            if (sb.Length <= 0) return 0;
            return DataBaseCom._db.ExecuteNonQuery(sb.ToString());
        }

        public int SetMaps(int roleid, string maps)
        {
            // Same pattern as SetDepartments, writing RoleID/MapID rows to Sys_Roles_Map.
            if (string.IsNullOrEmpty(maps)) return 0;

            string[] strMaps = maps.Split(',');
            const string sql = "insert into Sys_Roles_Map(RoleID,MapID) values({0},{1}) ";
            StringBuilder sb = new StringBuilder();
            foreach (string s in strMaps)
            {
                long id;
                if (!long.TryParse(s.Trim(), out id)) continue;
                sb.AppendFormat(sql, roleid, id);
                sb.AppendLine();
            }

            if (sb.Length <= 0) return 0;
            return DataBaseCom._db.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// 根据角色ID得到换分区域的编码
        /// </summary>
        public string GetAreaIDs(int roleid)
        {
            string areas = "";
            DataTable dt = DataBaseCom._db.ExecuteDataTable("select AreaID from Sys_Roles_Area where RoleID=@RoleID", new { RoleID = roleid });
            foreach (DataRow dr in dt.Rows)
            {
                // Joined the same way as GetDepIDs, giving "" when the role has no areas.
                areas += dr[0] + ",";
            }
            return areas.TrimEnd(',');
        }

        public string GetMapIDs(int roleid)
        {
            string maps = "";
            DataTable dt = DataBaseCom._db.ExecuteDataTable("select MapID from Sys_Roles_Map where RoleID=@RoleID", new { RoleID = roleid });
            foreach (DataRow dr in dt.Rows)
            {
                maps += dr[0] + ",";
            }
            return maps.TrimEnd(',');
        }


        /// <summary>
        /// 根据角色ID得到Keyid(获取部门ID)
        /// </summary>
        public string GetDptIDs(int roleid)
        {
            string dptid = "";
            // Runs the same query as GetDepIDs and returns the same comma-separated department
            // ids.
            DataTable dt = DataBaseCom._db.ExecuteDataTable("select depID from Sys_Roles_Departments where RoleID=@RoleID", new { RoleID = roleid });
            foreach (DataRow dr in dt.Rows)
            {
                dptid += dr[0] + ",";
            }
            return dptid.TrimEnd(',');
        }


        public DataTable GetMonitor(int RoleID)
        {
            string sql = "select * from Sys_Roles_Monitor where RoleID=@RoleID";
            // The anonymous object supplies the parameter name RoleID to match @RoleID.
            return DataBaseCom._db.ExecuteDataTable(sql, new { RoleID });
        }

        public int AddMonitor(int RoleID, int BatchRemoteDoor, int RequestDoor, int RemoteConfirmationDoor, int MapFunction, int IsMonitor)
        {
            // The six integer settings are written into the statement text in column order. Every
            // call inserts a new row, even if the role already has monitor settings.
            string sql = string.Format(@"insert into Sys_Roles_Monitor(RoleID,BatchRemoteDoor,RequestDoor,RemoteConfirmationDoor,MapFunction,IsMonitor)
                                            values({0},{1},{2},{3},{4},{5})", RoleID, BatchRemoteDoor, RequestDoor, RemoteConfirmationDoor, MapFunction, IsMonitor);
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }




        #endregion
    }
}
