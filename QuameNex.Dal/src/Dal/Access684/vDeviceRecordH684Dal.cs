/*
 * Reads every row of the vDeviceRecordH684 view that matches a caller-supplied filter, without
 * paging, for export to Excel.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System.Linq;
using QuameNex.Model;
using System.Data;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// vDeviceRecordH684Dal DAL类
    /// </summary>
    public class vDeviceRecordH684Dal : BaseRepository<vDeviceRecordH684Model>
    {
        #region boilerplate

        public static vDeviceRecordH684Dal Instance { get => SingletonProvider<vDeviceRecordH684Dal>.Instance; }

        #endregion

        /// <summary>
        /// 高级查询不分页，用以导出EXCEL
        /// </summary>
        public DataTable GetAllData(string strWhere)
        {
            // strWhere is appended after where 1=1, so an empty string returns the whole view and
            // any filter must start with AND. The listed columns set the table's column order.
            string sql = @"select RecordStatusName ,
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
                            IoType,IDCard,Phone
                        from vDeviceRecordH684 where 1=1 " + strWhere;

            return DataBaseCom._db.ExecuteDataTable(sql);
        }
    }
}
