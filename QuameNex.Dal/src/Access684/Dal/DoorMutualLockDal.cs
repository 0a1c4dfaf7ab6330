/*
 * Reads, updates and deletes door mutual lock rows, keyed by device ID and door number. Each row
 * holds a DoorNo and eight flag columns, Door1 to Door8. An update changes one flag column in one
 * row, the reads return a device's rows as DataTables, and a single delete clears every row for a
 * device. Values go to the inherited _db helper as named parameters.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Data;
using System.Linq;

namespace QuameNex.Access684.Dal
{
    public class DoorMutualLockDal : BaseRepository<DoorMutualLockModel>
    {
        public static DoorMutualLockDal Instance
        {
            get
            {
                return SingletonProvider<DoorMutualLockDal>.Instance;
            }
        }

        /// <summary>
        /// 修改门互锁标志
        /// </summary>
        /// <param name="DoorName">门名称</param>
        /// <param name="DeviceID">设备ID</param>
        /// <param name="DoorNo">门号</param>
        /// <param name="IsValue">修改为的值</param>
        /// <returns></returns>
        public int UpdateDoorMutualLockBy(string DoorName, int DeviceID, int DoorNo, int IsValue)
        {
            // A column name cannot be a SQL parameter, so DoorName is spliced into the text and
            // must name one of the flag columns. For example, "Door3" with DeviceID 5, DoorNo 2
            // and IsValue 1 sets Door3 to 1 in the row for door 2 of device 5. The call returns
            // the affected row count, which is 0 when no row matches.
            string strSql = string.Format("update DoorMutualLock set {0}=@IsValue where DeviceID=@DeviceID and DoorNo=@DoorNo", DoorName);
            return _db.ExecuteNonQuery(strSql, new { DeviceID, DoorNo, IsValue });
        }

        /// <summary>
        /// 根据DeviceID删除对应数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int DeleteDoorLockToDeviceID(int DeviceID)
        {
            string strSql = "delete DoorMutualLock where DeviceID=@DeviceID";
            return _db.ExecuteNonQuery(strSql, new { DeviceID });
        }


        /// <summary>
        /// 根据设备ID获取对应门互锁表数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDoorMutualLockBy(int DeviceID)
        {
            // The Door columns are renamed Reader, so callers see ReaderID and Reader1 to Reader8,
            // with rows in ascending DoorNo order.
            string strSql = @"select DoorNo as ReaderID,Door1 as Reader1,Door2 as Reader2,Door3 as Reader3,
                            Door4 as Reader4,Door5 as Reader5,Door6 as Reader6,Door7 as Reader7,Door8 as Reader8
                            from DoorMutualLock
                            where DeviceID=@DeviceID order by DoorNo asc";
            return _db.ExecuteDataTable(strSql, new { DeviceID });
        }

        /// <summary>
        /// 根据DeviceID查找对应数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDoorMutualLockByDevID(int DeviceID)
        {
            string strSql = "select * from DoorMutualLock where DeviceID=@DeviceID";
            return _db.ExecuteDataTable(strSql, new { DeviceID });
        }
    }
}
