/*
 * Static helpers for face devices, built on FaceDevListDal and the shared DataBaseCom._db, that
 * format SQL text with string.Format. Every string value this class formats into SQL first goes
 * through EscapeSql, which doubles single quotes. GetWhere passes its where text on as given.
 */
using QuameNex.Common.Data;
using QuameNex.Dal;
using QuameNex.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuameNex.Bll
{
    /// <summary>
    /// 门禁设备
    /// </summary>
    public class FaceDeviceBll
    {
        /// <summary>
        /// 获取
        /// </summary>
        public static IEnumerable<FaceDevListModel> GetWhere(string where)
        {
            return FaceDevListDal.Instance.GetWhere(where);
        }

        /// <summary>
        /// 获取门禁设备
        /// </summary>
        public static IEnumerable<FaceDevListModel> GetAll()
        {
            return FaceDevListDal.Instance.GetAll();
        }

        /// <summary>
        /// 按照设备类型获取门禁设备
        /// </summary>
        public static IEnumerable<FaceDevListModel> GetTypeAll(string type)
        {
            // Filters devices by DevType, with the type escaped.
            return FaceDevListDal.Instance.GetWhere(string.Format(" AND DevType='{0}'", EscapeSql(type)));
        }

        /// <summary>
        /// 修改门禁
        /// </summary>
        /// <param name="mod">门禁数据</param>
        public static int Edit(FaceDevListModel mod)
        {           
            // Updates the row keyed by the ID column directly through DataBaseCom._db.
            return DataBaseCom._db.Update(mod, "ID");
        }

        /// <summary>
        /// 删除门禁
        /// </summary>
        /// <param name="id">门禁ID</param>
        public static int Delete(int id)
        {
            // The id is an int, so it is formatted into the condition without escaping.
            return FaceDevListDal.Instance.DeleteWhere(string.Format(" and ID = {0}", id));
        }

        /// <summary>
        /// 添加门禁
        /// </summary>
        /// <param name="mod">门禁数据</param>
        public static int Add(FaceDevListModel mod)
        {
            // A device whose DevIP already exists is not inserted again; its ID is returned
            // instead. Otherwise the new identity value is returned.
            var devInfo = FaceDevListDal.Instance.GetWhere(string.Format(" AND DevIP='{0}'", EscapeSql(mod.DevIP))).FirstOrDefault();
            if (devInfo == null)
            {
                return DataBaseCom._db.InsertIdentityBy(mod, "id");
            }
            return devInfo.ID;

        }

        /// <summary>
        /// 获取门禁绑定的读卡器信息
        /// </summary>
        /// <param name="faceIP"></param>
        /// <returns></returns>
        public static DataTable GetDoorInfo(string faceIP)
        {
            // Lists the doors whose FaceIP matches, joined to their device for the area, serial
            // number and device name.
            string sql =
                string.Format(@"SELECT DV.AreaID,DV.DeviceID,DV.DeviceSerialNumber SN,DV.DeviceName,DR.DoorID,DR.DoorName,DR.DoorNo  
FROM DoorList DR INNER JOIN DeviceList DV ON DR.DeviceID=DV.DeviceID WHERE DR.FaceIP='{0}'", EscapeSql(faceIP));
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        public static FaceDevListModel GetByTaskID(string taskID)
        {
            // An empty or null taskID returns a blank model without querying. A task with no
            // matching device returns null.
            if (string.IsNullOrEmpty(taskID)) return new FaceDevListModel();
            string sql = string.Format(@"SELECT D.* FROM QuameNex_FaceTask T INNER JOIN QuameNex_FaceDevList D ON T.FaceIP=D.DevIP WHERE T.TaskID='{0}'", EscapeSql(taskID));
            return DataBaseCom._db.ExecuteReader<FaceDevListModel>(sql, null).FirstOrDefault();
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Null passes through unchanged, and it's becomes it''s.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
