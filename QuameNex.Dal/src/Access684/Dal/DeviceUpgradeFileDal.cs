/*
 * Looks up device upgrade file records by file name through the inherited _db helper, and exposes
 * the DAL as an instance obtained from SingletonProvider.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Data;
using System.Linq;

namespace QuameNex.Access684.Dal
{
   public class DeviceUpgradeFileDal : BaseRepository<DeviceUpgradeFileModel>
    {
        public static DeviceUpgradeFileDal Instance
        {
            get
            {
                return SingletonProvider<DeviceUpgradeFileDal>.Instance;
            }
        }
        /// <summary>
        /// 获取升级文件数目
        /// </summary>
        /// <param name="FileName">升级文件名称</param>
        /// <returns></returns>
        public DataTable GetUpgradeFileCount(string FileName)
        {
            // Despite the method name, it returns the matching FileID rows, not a number, so the
            // count is the table's row count. A name with no match gives an empty table.
            string sqlStr = "select FileID from DeviceUpgradeFile where [FileName]=@FileName";
            return _db.ExecuteDataTable(sqlStr, new { FileName });
        }
    }
}
