/*
 * Repository for DBrushRecordXModel rows that adds one query returning a single row of
 * DBrushRecordX, and is reached through Instance.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class DBrushRecordXDal : BaseRepository<DBrushRecordXModel>
    {
        
        public static DBrushRecordXDal Instance
        {
            get
            {
                return SingletonProvider<DBrushRecordXDal>.Instance;
            }
        }
        public IEnumerable<DBrushRecordXModel> GetTop1()
        {
            // There is no ORDER BY, so which row TOP 1 returns is up to the database; the empty
            // object means nothing is bound.
            string strSQl = "select top 1 * from DBrushRecordX ";
            return GetList(strSQl, new { });
        }
    }
}
