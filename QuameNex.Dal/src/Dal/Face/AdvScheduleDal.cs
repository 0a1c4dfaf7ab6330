/*
 * Edits, deletes and adds FaceDevAdvSchedule rows through one shared instance. Edits bind the
 * model's properties by name, and deletes take a comma-separated ID list.
 */
using System;
using System.Globalization;
using System.Linq;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model.Face;

namespace QuameNex.Dal.Face
{
    /// <summary>
    /// 广告
    /// </summary>
    public class AdvScheduleDal : BaseRepository<AdvSchedule>
    {
        public static AdvScheduleDal Instance { get => SingletonProvider<AdvScheduleDal>.Instance; }

        /// <summary>
        /// 修改
        /// </summary>
        public int Edit(AdvSchedule mod)
        {
            // Text and Image are written in brackets because both are also T-SQL type names. The
            // method returns the number of rows affected.
            string sql = @"UPDATE FaceDevAdvSchedule SET Name=@Name,StartDate=@StartDate,EndDate=@EndDate,
ContentType=@ContentType,[Text]=@Text,[Image]=@Image WHERE ID=@ID";

            return Common.Data.DataBaseCom._db.ExecuteNonQuery(sql, mod);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public int Delete(string ids)
        {
            // Each ID is trimmed of spaces and single quotes and parsed as a long, so "3, '7'"
            // becomes "3,7". Empty entries are skipped, and any non-numeric entry throws before
            // the SQL runs.
            string idList = string.Join(",", (ids ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => long.Parse(id.Trim().Trim('\'').Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
            string sql = string.Format("DELETE FaceDevAdvSchedule WHERE ID IN({0})", idList);

            return Common.Data.DataBaseCom._db.ExecuteNonQuery(sql);
        }

        public int Add(AdvSchedule mod)
        {
            // Inserts through InsertIdentityBy with "id" as the column name.
            return Common.Data.DataBaseCom._db.InsertIdentityBy(mod, "id");
        }
    }
}
