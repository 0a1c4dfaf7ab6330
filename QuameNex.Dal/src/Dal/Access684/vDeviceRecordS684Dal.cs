/*
 * Reads the vDeviceRecordS684 view without paging under a caller-supplied filter. The returned
 * table also carries EmpNo, OperatorState and the temperature fields.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Linq;
using QuameNex.Model;
using System.Data;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// vDeviceRecordS684Dal DAL类
    /// </summary>
    public class vDeviceRecordS684Dal : BaseRepository<vDeviceRecordS684Model>
    {
        #region boilerplate

        public static vDeviceRecordS684Dal Instance { get => SingletonProvider<vDeviceRecordS684Dal>.Instance; }

        #endregion

        /// <summary>
        /// 不分页
        /// </summary>
        public DataTable GetAllData(string strWhere)
        {
            // The filter is concatenated after where 1=1, so it must begin with AND, and an empty
            // filter selects every row of the view. The column list fixes the order of the
            // exported columns.
            string sql = @"select RecordStatusName ,
                            EmpNo,
                            EmpName ,
                            DptName ,
                            CardID ,
                            DeviceName ,
                            DoorName ,
                            RecordTime ,
                            RecordTypeName ,
                            EventName ,
                            OperatorName ,
                            OperatorTime ,
                            OperatorState,
                            IoType,Temperature,TemperatureState,IDCard,Phone
                        from vDeviceRecordS684 where 1=1 " + strWhere;

            return DataBaseCom._db.ExecuteDataTable(sql);
        }
    }
}
