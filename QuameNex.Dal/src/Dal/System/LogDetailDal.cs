/*
 * Reads and deletes sys_logdetails rows for a log: GetBy returns one log's details, and DeleteBy
 * removes the details of several logs given as a comma-separated ID list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal.SystemLog
{
    public class LogDetailDal : BaseRepository<LogDetailModel>
    {
        public static LogDetailDal Instance
        {
            get
            {
                return SingletonProvider<LogDetailDal>.Instance;
            }
        }

        public IEnumerable<LogDetailModel> GetBy(int logId)
        {
            // The anonymous object's LogId property supplies the value to match.
            return DataBaseCom._db.GetWhere<LogDetailModel>(new { LogId = logId });
        }

        public int DeleteBy(string logIds)
        {
            // Each token is trimmed and parsed as a long, so "3, 5,,7" becomes 3,5,7; a
            // non-numeric token makes long.Parse throw before any SQL runs.
            var ids = (logIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => long.Parse(s.Trim()).ToString());
            var sql = "delete sys_logdetails where logid in (" + string.Join(",", ids) + ")";
            return DataBaseCom._db.ExecuteNonQuery(sql, null);
        }
    }
}
