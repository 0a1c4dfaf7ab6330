/*
 * Computes the next permission group code as one more than the code of the CompetenceGroup row
 * with the highest ID.
 */
using System;
using System.Linq;
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class CompetenceGroupDal : QuameNex.Common.Data.BaseRepository<CompetenceGroupModel>
    {
        #region 实现单例
        public static CompetenceGroupDal Instance
        {
            get { return SingletonProvider<CompetenceGroupDal>.Instance; }
        } 
        #endregion

        public int GetMaxComGroupCode()
        {
            try
            {
                int ComGroupCode = 0;
                // Takes the code from the row with the highest CompetenceGroupID, not the highest
                // code: if that row has code 7 the result is 8, an empty table gives 1, and any
                // exception returns -1.
                string sqlstr = "select top 1 CompetenceGroupCode from CompetenceGroup order by CompetenceGroupID desc";
                System.Data.DataTable table = DataBaseCom._db.ExecuteDataTable(sqlstr);
                if (table.Rows.Count > 0)
                {
                    ComGroupCode = Convert.ToInt32(table.Rows[0][0]);
                }

                return ComGroupCode + 1;
            }
            catch { return -1; }
        }
    }
}
