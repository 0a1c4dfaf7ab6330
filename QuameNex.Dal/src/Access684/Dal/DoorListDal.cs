/*
 * Reads and writes rows of the DoorList table for access-control doors, reached through one shared
 * instance. Each method builds a SQL string and passes its values as an anonymous object to the
 * inherited _db helper. It returns a row count, a scalar, a DataTable or DoorListModel objects
 * mapped by the inherited GetList. Several queries join DeviceList to find a door by device serial
 * number or device name, and one joins FP1Device to add a reader base code. The class keeps no
 * fields of its own, so its methods can be called in any order.
 */
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace QuameNex.Access684.Dal
{
    /// <summary>
    /// Adds DoorList-specific queries on top of the _db and GetList members inherited from
    /// BaseRepository.
    /// </summary>
    public class DoorListDal : BaseRepository<DoorListModel>
    {
        /// <summary>
        /// Callers reach the shared object handed out by SingletonProvider through this property
        /// rather than constructing their own.
        /// </summary>
        public static DoorListDal Instance
        {
            get
            {
                return SingletonProvider<DoorListDal>.Instance;
            }
        }
        public override int Update(DoorListModel mod)
        {
            // Passes the whole model to _db.Update with DoorID named as the key column.
            return _db.Update(mod, "DoorID");
        }
        public IEnumerable<DoorListModel> GetDoorListBy(int DeviceID)
        {
            // Delegates to GetDoorByDevIDList, so the returned models carry only DoorID, DoorNo
            // and DoorName.
            return GetDoorByDevIDList(DeviceID);
        }

        /// <summary>
        /// 根据DeviceID删除对应数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int DeleteDoorToDeviceID(int DeviceID)
        {
            // Deletes every door row of the device and returns the number removed, 0 when the
            // device has none.
            string strSql = "delete DoorList where DeviceID=@DeviceID";
            return _db.ExecuteNonQuery(strSql, new { DeviceID });
        }

        /// <summary>
        /// 判断IP是否已经被使用
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="ipchannel"></param>
        /// <returns></returns>
        public bool IsExistsIP(string ip, int ipchannel)
        {
            // AND binds tighter than OR, so a row matches only when the IP and channel sit in the
            // same slot. For example, VideoIP1 equal to ip with VideoIPChannel2 equal to the
            // channel does not count.
            string strSql = @"select count(*) from DoorList where VideoIP1=@IP and VideoIPChannel1=@Channel
                            or VideoIP2=@IP and VideoIPChannel2=@Channel";
            object obj = _db.ExecuteScalar(strSql, new { IP = ip, Channel = ipchannel });
            int num = ConvertHelper.ToInt32(obj, 0);
            return num > 0;
        }

        public DataTable GetByDevSnAndDoorNo(string devSn, int doorNo)
        {
            // The inner join leaves out doors whose DeviceID has no DeviceList row. Several rows
            // can come back if serial numbers repeat.
            string strSql = @"SELECT DO.* FROM DoorList DO 
INNER JOIN DeviceList DE ON DO.DeviceID = DE.DeviceID
WHERE DE.DeviceSerialNumber=@DevSn AND DO.DoorNo=@DoorNo";

            return _db.ExecuteDataTable(strSql, new { DevSn = devSn, DoorNo = doorNo });
        }

        public int UpdateDoorToID(DoorListModel model, int DoorID)
        {
            // Overwrites the lock, password, timing, defense and no-remote columns in one
            // statement. Columns not listed here, such as DoorName or the Arming settings, keep
            // their stored values.
            string strSql = @"update DoorList set DoorType=@DoorType,LockType=@LockType,OpenPwd=@OpenPwd,DuressPwd=@DuressPwd,OpenPWD1=@OpenPWD1,OpenPWD2=@OpenPWD2,OpenPWD3=@OpenPWD3,OpenPWD4=@OpenPWD4,
                            DriveTime=@DriveTime,DoorSensorDelay=@DoorSensorDelay,
                            DefenseEnable=@DefenseEnable,
                            D1DynCodeEnable=@D1DynCodeEnable,NoRemoteTime1=@NoRemoteTime1,NoRemoteTime2=@NoRemoteTime2,
                            NoRemoteTime3=@NoRemoteTime3,NoRemoteTime4=@NoRemoteTime4,
                            EnablenoRemote=@EnablenoRemote,EnableOpenTime=@EnableOpenTime,EnableCloseTime=@EnableCloseTime,
                            DynCodeValidSec=@DynCodeValidSec
                            where DoorID=@DoorID";
            // The property names of this object supply the @ parameters above, so each name must
            // match its placeholder exactly.
            return _db.ExecuteNonQuery(strSql, new { model.DoorType, model.LockType, model.OpenPwd, model.DuressPwd, model.OpenPWD1, model.OpenPWD2, model.OpenPWD3, model.OpenPWD4,
                model.DriveTime, model.DoorSensorDelay, model.DefenseEnable, model.D1DynCodeEnable, model.NoRemoteTime1, model.NoRemoteTime2, model.NoRemoteTime3, model.NoRemoteTime4
                , model.EnablenoRemote, model.EnableOpenTime, model.EnableCloseTime, model.DynCodeValidSec, DoorID });
        }

        /// <summary>
        /// Builds a partial update in which some columns are written only when a flag is set or a
        /// value is present. The no-remote, arming, modify and timeout columns are always written.
        /// </summary>
        public int UpdateDoorToID(DoorListModel model, int DoorID, bool isLockType, bool isDriveTime, bool isDynCodeEnable)
        {
            // Collects the optional SET clauses, each ending in a comma so the fixed column list
            // can follow directly.
            StringBuilder sbSet = new StringBuilder();

            if (isLockType)
            {
                sbSet.Append("LockType=@LockType,");
            }
            // A null or empty password leaves the stored value as it is, so this overload cannot
            // clear a password to empty. The same rule applies to OpenPWD1 through OpenPWD4 and
            // DuressPwd.
            if (!string.IsNullOrEmpty(model.OpenPwd))
            {
                sbSet.Append("OpenPwd=@OpenPwd,");
            }
            if (!string.IsNullOrEmpty(model.OpenPWD1))
            {
                sbSet.Append("OpenPWD1=@OpenPWD1,");
            }
            if (!string.IsNullOrEmpty(model.OpenPWD2))
            {
                sbSet.Append("OpenPWD2=@OpenPWD2,");
            }
            if (!string.IsNullOrEmpty(model.OpenPWD3))
            {
                sbSet.Append("OpenPWD3=@OpenPWD3,");
            }
            if (!string.IsNullOrEmpty(model.OpenPWD4))
            {
                sbSet.Append("OpenPWD4=@OpenPWD4,");
            }
            if (!string.IsNullOrEmpty(model.DuressPwd))
            {
                sbSet.Append("DuressPwd=@DuressPwd,");
            }
            if (isDriveTime)
            {
                sbSet.Append("DriveTime=@DriveTime,");
            }
            //一人一密
            if (isDynCodeEnable)
            {
                // The dynamic-code flag and its validity seconds are always written together under
                // the one flag.
                sbSet.Append("D1DynCodeEnable=@D1DynCodeEnable,");
                sbSet.Append("DynCodeValidSec=@DynCodeValidSec,");
            }

            string strSql = string.Empty;
            // With no optional clause, the statement begins straight at NoRemoteTime1.
            if (string.IsNullOrEmpty(sbSet.ToString()))
            {
                strSql = @"update DoorList set NoRemoteTime1=@NoRemoteTime1,NoRemoteTime2=@NoRemoteTime2,
                            NoRemoteTime3 = @NoRemoteTime3,NoRemoteTime4 = @NoRemoteTime4,
                            EnablenoRemote = @EnablenoRemote,EnableOpenTime = @EnableOpenTime,EnableCloseTime = @EnableCloseTime,
                            ArmingCount=@ArmingCount,ArmingIntervalSec=@ArmingIntervalSec,ArmingByUserInDelay=@ArmingByUserInDelay,
                            ArmingByUserInID=@ArmingByUserInID,BtnArmingDelay=@BtnArmingDelay,
                            ModifyBy=@ModifyBy,ModifyDate=@ModifyDate,DoorTimeoutSec=@DoorTimeoutSec
                            where DoorID = @DoorID";
            }
            else
            {
                // The trailing comma of the last appended clause separates it from NoRemoteTime1.
                // For example, with only isLockType set, the text becomes "update DoorList set
                // LockType=@LockType, NoRemoteTime1=…".
                strSql = @"update DoorList set " + sbSet.ToString() + @" NoRemoteTime1=@NoRemoteTime1,NoRemoteTime2=@NoRemoteTime2,
                            NoRemoteTime3 = @NoRemoteTime3,NoRemoteTime4 = @NoRemoteTime4,
                            EnablenoRemote = @EnablenoRemote,EnableOpenTime = @EnableOpenTime,EnableCloseTime = @EnableCloseTime,
                            ArmingCount=@ArmingCount,ArmingIntervalSec=@ArmingIntervalSec,ArmingByUserInDelay=@ArmingByUserInDelay,
                            ArmingByUserInID=@ArmingByUserInID,BtnArmingDelay=@BtnArmingDelay,
                            ModifyBy=@ModifyBy,ModifyDate=@ModifyDate,DoorTimeoutSec=@DoorTimeoutSec
                            where DoorID = @DoorID";
            }

            // Every candidate value is supplied whether or not its clause was added, so the SQL
            // text alone decides which columns change.
            return _db.ExecuteNonQuery(strSql, new { model.NoRemoteTime1, model.NoRemoteTime2, model.NoRemoteTime3, model.NoRemoteTime4
                , model.EnablenoRemote, model.EnableOpenTime, model.EnableCloseTime, model.ArmingCount, model.ArmingIntervalSec, model.ArmingByUserInDelay
                , model.ArmingByUserInID, model.BtnArmingDelay, model.ModifyBy, model.ModifyDate, model.DoorTimeoutSec, DoorID
                , model.LockType, model.OpenPwd, model.OpenPWD1, model.OpenPWD2, model.OpenPWD3, model.OpenPWD4, model.DuressPwd
                , model.DriveTime, model.D1DynCodeEnable, model.DynCodeValidSec });
        }

        public System.Data.DataTable GetDoorListByDeviceID(int DeviceID)
        {
            // Aliases reshape the columns: OpenPwd becomes SuperPWD and ISJKSecond becomes
            // JKDoubleEn. ISNULL gives DoorTimeoutSec 10 and JKDoubleEn 0 when the stored values
            // are NULL. The left join keeps doors with no matching FP1Device; for them
            // WeigendReaderBaseCode is NULL under SQL Server's default NULL concatenation. For
            // AreaCode 5 and MacID "AB", the value is "5,AB". Rows come back in DoorNo order.
            string strSql = @"select DoorNo,OpenPwd as SuperPWD,DuressPwd as DuressPWD,DriveTime,LockType,DefenseEnable,
                            OpenPWD1,OpenPWD2,OpenPWD3,OpenPWD4,RS485Addr,D1DynCodeEnable,DynCodeValidSec,
                            EnablenoRemote,EnableOpenTime,EnableCloseTime,BtnRtConfirmEnable,MultiCardIntervalSec,EnterTimeoutMin,
                            BtnValidSec,ArmingCount,ArmingIntervalSec,ArmingByUserInID,ArmingByUserInDelay,BtnArmingDelay,
                            FirstCardNum,ISNULL(DoorTimeoutSec,10) AS DoorTimeoutSec,ISNULL(ISJKSecond,0) AS JKDoubleEn,AntiPassHandle,
                            DynCodeType,SenLevel,RS485VoiceAddr,ForceOpenSec,DoorOpenWarnSec,CAST(F.AreaCode AS varchar)+','+ F.MacID AS WeigendReaderBaseCode,
                            humanCtrlDoorFunc,doorHumanCardVerify
                         from DoorList LEFT JOIN FP1Device F ON F.DevIP=DoorList.FingerIP where DeviceID=@DeviceID order by DoorNo asc";

            return _db.ExecuteDataTable(strSql, new { DeviceID });
        }

        /// <summary>
        /// 根据DeviceID查找对应数据
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDoorListByDevID(int DeviceID)
        {
            // Returns every column with no ordering applied.
            string strSql = "select * from DoorList where DeviceID=@DeviceID";
            return _db.ExecuteDataTable(strSql, new { DeviceID });
        }

        public IEnumerable<DoorListModel> GetDoorByDevIDList(int DeviceID)
        {
            // Only three columns are selected, so the other model properties keep their default
            // values. Rows are sorted by door number.
            string strSql = "select DoorID,DoorNo,DoorName from DoorList where DeviceID=@DeviceID ORDER BY DoorNO ASC";
            return GetList(strSql, new { DeviceID });
        }

        public IEnumerable<DoorListModel> GetDoorNoRemoteList(int DeviceID)
        {
            try
            {
                // Fetches the no-remote time windows and their enable flag for each door of the
                // device, ordered by door number.
                string strSql = @"select DoorID,DoorNo,DoorName,NoRemoteTime1,NoRemoteTime2,NoRemoteTime3,
                            NoRemoteTime4,EnablenoRemote from DoorList where DeviceID=@DeviceID ORDER BY DoorNO ASC";
                return GetList(strSql, new { DeviceID });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 返回DoorID，以逗号隔开
        /// </summary>
        /// <param name="doorNames"></param>
        /// <returns></returns>
        public string GetDoorIDs(string doorNames)
        {
            string str = "";
            // The IN list text comes from RoleDal.ToNameList applied to doorNames, and the query
            // binds no parameters.
            var sds = _db.ExecuteDataTable(string.Format("select DoorID from DoorList where DoorName in ({0})", QuameNex.Dal.RoleDal.ToNameList(doorNames)));
            foreach (DataRow row in sds.Rows)
            {
                // Each DoorID is followed by a comma. Rows 3 and 7 build "3,7,", which TrimEnd
                // turns into "3,7", and no rows give an empty string.
                str = str + row[0] + ",";
            }

            return str.TrimEnd(',');
        }

        /// <summary>
        /// 返回DoorNo，以逗号隔开
        /// </summary>
        /// <param name="doorNames"></param>
        /// <returns></returns>
        public string GetDoorNos(string doorNames)
        {
            string str = "";
            // Works like GetDoorIDs but collects DoorNo values, in whatever order the database
            // returns them.
            var sds = _db.ExecuteDataTable(string.Format("select DoorNo from DoorList where DoorName in ({0})", QuameNex.Dal.RoleDal.ToNameList(doorNames)));
            foreach (DataRow row in sds.Rows)
            {
                str = str + row[0] + ",";
            }

            return str.TrimEnd(',');
        }
        /// <summary>
        /// 获取门位信息
        /// </summary>
        /// <param name="DeviceSerialNumber"></param>
        /// <param name="DoorNo"></param>
        /// <returns></returns>
        public DataTable GetDoorInfo(string DeviceSerialNumber, string DoorNo)
        {
            // The WHERE condition on b removes rows with no device match, so this left join
            // behaves like an inner join. DoorNo is passed here as a string.
            string strSql = "select a.* from DoorList a left join DeviceList b on a.DeviceID = b.DeviceID where b.DeviceSerialNumber=@DeviceSerialNumber and a.DoorNo=@DoorNo";
            return _db.ExecuteDataTable(strSql, new { DeviceSerialNumber, DoorNo });
        }

        public IEnumerable<DoorListModel> GetDoorForAns(int groupID, string isForSave)
        {
            // Returns the doors whose number matches an AntiPassback ReaderID on the same device
            // within the given group, ordered by DoorID.
            string strSql = @"select DoorName,DoorNo,DoorList.DeviceID from DoorList inner join  AntiPassback on DoorList.DoorNo = AntiPassback.ReaderID and DoorList.DeviceID = AntiPassback.DeviceID where  GroupID = @GroupID  order by doorid asc";
            return GetList(strSql, new { GroupID = groupID });
        }

        public IEnumerable<DoorListModel> GetDoorForNoAns(string DeviceID)
        {
            // Keeps the doors of the device that appear in no AntiPassback row for that device,
            // whatever the group.
            string strSql = @"select DoorName,DoorNo,DeviceID from DoorList where DeviceID = @DeviceID and not exists (select 1 from AntiPassback where DeviceID = @DeviceID and DoorList.DoorNo = AntiPassback.ReaderID) order by doorid asc";
            return GetList(strSql, new { DeviceID });
        }

        public DataTable GetDoorXGList(string strWhere)
        {
            try
            {
                // strWhere is appended after "where 1=1", so it must be empty or start with a
                // connector such as AND.
                string strSql = "select DoorNo,DoorName,XFlag from DoorList where 1=1 " + strWhere + " ORDER BY DoorNO ASC";
                return _db.ExecuteDataTable(strSql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int UpdateDoorXG(string XFlag, string DoorNo, string DeviceID)
        {
            // Sets XFlag on the single door identified by device and door number and returns the
            // rows changed.
            string strSql = @"update DoorList set XFlag=@XFlag where DeviceID = @DeviceID and DoorNo =@DoorNo";
            return _db.ExecuteNonQuery(strSql, new { XFlag, DoorNo, DeviceID });
        }

        public string GetDoorNameByWhere(int DeviceID,int DoorNo)
        {
            string strReult = string.Empty;
            string sql = "SELECT DoorName from DoorList where DeviceID =@DeviceID and DoorNo =@DoorNo";
            var dt= _db.ExecuteDataTable(sql, new { DeviceID, DoorNo });
            // Takes the first row's DoorName and returns an empty string when nothing matches.
            if (dt.Rows.Count > 0)
            {
                strReult = ConvertHelper.ToString(dt.Rows[0][0]);
            }
            return strReult;
          
        }

        public IEnumerable<DoorListModel> GetDeviceAndDoors(int DeviceID,string DoorNo)
        {
            // DoorNo is a comma-separated list placed into the IN clause text, so "1,2" becomes in
            // (1,2). Only DeviceID is bound as a parameter.
            string strSql = "select * from DoorList where DeviceID =@DeviceID and DoorNo in ("+ DoorNo +")";
            return GetList(strSql, new { DeviceID });
        }

        /// <summary>
        /// 获取某设备某门设置为第一卡门的门号
        /// </summary>
        /// <param name="DeviceID">设备ID</param>
        /// <returns></returns>
        public string GetFirstDoorNo(string DeviceID)
        {
            var strReult = string.Empty;
            try
            {
                // If several doors carry isfirstDoor = 1, only the first row returned is used.
                string strSql = "select DoorNo from DoorList where DeviceID=@DeviceID and isfirstDoor = 1";
                var dtResult = _db.ExecuteDataTable(strSql, new { DeviceID });
                if (dtResult.Rows.Count > 0)
                {
                    strReult = ConvertHelper.ToString(dtResult.Rows[0][0]);
                }
                return strReult;
            }
            catch
            {
                // Any error also yields an empty string, so callers cannot tell a failure apart
                // from a device with no first-card door.
                return strReult;
            }
        }

        //读取通道类型
        public int GetGateInOutByWhere(int DoorID)
        {
            // Returns 0 when the DoorID has no row.
            int intResult = 0;
            string sql = "SELECT GateInOut from DoorList where DoorID=@DoorID";
            var dt = _db.ExecuteDataTable(sql, new { DoorID });
            if (dt.Rows.Count > 0)
            {
                intResult = ConvertHelper.ToInt32(dt.Rows[0][0]);
            }
            return intResult;

        }
        //修改通道类型
        public int UpdateGateInOut(int GateInOut,int DoorID)
        {
                // Returns the number of rows changed, 0 when the DoorID does not exist.
                string strSql = @"update DoorList set GateInOut=@GateInOut where DoorID=@DoorID";
                return _db.ExecuteNonQuery(strSql, new { GateInOut, DoorID });
        }

        /// <summary>
        /// 根据设备名称，门号查询门名
        /// </summary>
        /// <param name="DeviceName"></param>
        /// <param name="doorNo"></param>
        /// <returns></returns>
        public string GetDoorListByDeviceName(string DeviceName,int doorNo)
        {
            string result=string.Empty;
            try
            {
                // The filter on DeviceName drops rows without a device match. If device names
                // repeat, only the first row's DoorName is returned.
                string strSql = "select DoorName from DoorList left join DeviceList on DoorList.DeviceID = DeviceList.DeviceID where DeviceName =@DeviceName and doorNo = @doorNo";
                var dtResult = _db.ExecuteDataTable(strSql, new { DeviceName, doorNo });
                if (dtResult.Rows.Count > 0)
                {
                    result = ConvertHelper.ToString(dtResult.Rows[0][0]);
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
