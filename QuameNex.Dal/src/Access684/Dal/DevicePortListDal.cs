/*
 * Sets a port's InValidState and lists a device's ports, linking ports to devices by serial number
 * rather than by device ID.
 */
namespace QuameNex.Access684.Dal
{
    using QuameNex.Access684.Model;
    using QuameNex.Common.Data;
    using QuameNex.Common.Provider;
    using System.Data;

    public class DevicePortListDal : BaseRepository<DevicePortListModel>
    {
        #region 单例实体
        public static DevicePortListDal Instance { get { return SingletonProvider<DevicePortListDal>.Instance; } }
        #endregion

        public int UpdateValidState(int DevicePortID, int InValidState)
        {
            string strSql = @"update DevicePortList set InValidState=@InValidState where DevicePortID=@DevicePortID";
            return _db.ExecuteNonQuery(strSql, new { DevicePortID = DevicePortID, InValidState = InValidState });
        }

        public DataTable GetUserInByDeviceID(int DeviceID)
        {
            // DevicePortList is reached through DeviceList because it holds the serial number, not
            // the DeviceID; rows come back ordered by PortNo ascending.
            string strSql = @"select DevicePortList.PortNo,DevicePortList.InValidState from DevicePortList
                            inner join DeviceList on DevicePortList.DeviceSerialNumber=DeviceList.DeviceSerialNumber
                            where DeviceList.DeviceID=@DeviceID
                            order by DevicePortList.PortNo asc";
            return _db.ExecuteDataTable(strSql, new { DeviceID = DeviceID });
        }
    }
}
