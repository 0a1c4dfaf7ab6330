/*
 * Supplies area tree nodes whose display name joins the area name with its ServerLocalIp. It
 * returns either every child of a parent or only the children a role may see through
 * Sys_Roles_Area.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Dal.TreeModel;

namespace QuameNex.Access684.Dal
{
    public class AreaToIpDal : QuameNex.Common.Data.BaseRepository<AreaToIpModel>
    {
        #region 实现单例
        public static AreaToIpDal Instance
        {
            get { return SingletonProvider<AreaToIpDal>.Instance; }
        }
        #endregion

        public IEnumerable<AreaToIpModel> GetChildren(int AreaParentID = 0)
        {
            // AreaName is rebuilt as the name followed by the IP in parentheses; under SQL
            // Server's default concatenation, a NULL ServerLocalIp makes the whole label NULL.
            string sqlstr = @"select AreaID,AreaName+'('+ServerLocalIp+')' as AreaName,AreaParentID from AreaList
                            where AreaParentID=@AreaParentID";
            return base.GetList(sqlstr, new { AreaParentID });
        }

        public IEnumerable<AreaToIpModel> GetChildren(int RoleID, int AreaParentID)
        {
            // The inner join keeps only areas that are both granted to RoleID and placed under
            // AreaParentID.
            string sqlstr = @"select AreaList.AreaID,AreaList.AreaName+'('+AreaList.ServerLocalIp+')' as AreaName,AreaList.AreaParentID from AreaList
                            inner join Sys_Roles_Area on AreaList.AreaID=Sys_Roles_Area.AreaID
                            where Sys_Roles_Area.RoleID=@RoleID and AreaList.AreaParentID=@AreaParentID";
            return base.GetList(sqlstr, new { RoleID, AreaParentID });
        }
    }
}
