/*
 * Provides one shared repository for roll-call areas and reads a single area's ID and Name as a
 * DataTable.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Access684.Model;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// RollCallAreaDal DAL类
    /// </summary>
    public class RollCallAreaDal : BaseRepository<RollCallArea>
    {
        #region boilerplate

        public static RollCallAreaDal Instance { get => SingletonProvider<RollCallAreaDal>.Instance; }

        #endregion
        public System.Data.DataTable GetTaskTable(int id)
        {
            // The ID is bound as a parameter, and an unknown ID returns an empty table.
            string sql = "SELECT ID,Name FROM RollCallArea WHERE ID=@id";
            return Common.Data.DataBaseCom._db.ExecuteDataTable(sql, new { id = id });
        }

    }
}
