/*
 * Stores and reads device event linkage rules, in which an input event on an input address of a
 * door triggers an output. It also looks up device input ports in DevicePortList, matched by
 * serial number. The duplicate count and the closing-state lookup exclude the linkage being edited
 * by its EventLinkageID, so an existing rule is not compared with itself.
 */
using System;
using System.Data;
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    public class DeviceEventLinkageDal : QuameNex.Common.Data.BaseRepository<DeviceEventLinkageModel>
    {
        #region 实现单例
        public static DeviceEventLinkageDal Instance
        {
            get { return SingletonProvider<DeviceEventLinkageDal>.Instance; }
        } 
        #endregion

        /// <summary>
        /// 根据设备ID号和输入点事件类型获取对应类型数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public int GetEventLinkageCount(DeviceEventLinkageModel entity)
        {
            // Counts other linkages that share device, input event, input address, door and output
            // address. If row 5 has that key, editing row 5 returns 0, while a new entity with
            // EventLinkageID 0 returns 1. COUNT always yields one row, so Rows[0][0] exists.
            string sql = @"select COUNT(EventLinkageID) from DeviceEventLinkage
                            where DeviceID=@DeviceID and InputEvent=@InputEvent 
                            and InputAddr=@InputAddr and DoorNo=@DoorNo and OutputAddr=@OutputAddr and EventLinkageID<>@EventLinkageID";
            return Convert.ToInt32(DataBaseCom._db.ExecuteDataTable(sql,
                          new { entity.DeviceID, entity.InputEvent, entity.InputAddr, entity.DoorNo, entity.EventLinkageID, entity.OutputAddr }).Rows[0][0]);
        }

        /// <summary>
        /// 通过设备ID获取联动设置
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetEventLinkageBy(int DeviceID)
        {
            // EventLinkageID is aliased to [Index] in brackets because INDEX is a reserved word in
            // SQL Server; rows are ordered by door, then by linkage ID.
            string sqlstr = @"select EventLinkageID as [Index],DoorNo as ReaderID,InputEvent,InputAddr,
                            OutputEvent,OutputAddr,ExportTime,GenRecord from DeviceEventLinkage
                            where DeviceID=@DeviceID
                            order by DoorNo,EventLinkageID asc";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID });
        }

        /// <summary>
        /// 设备ID中获取对应的门磁状态
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int GetClosingState(int DeviceID, int InputAddr, int EventLinkageID)
        {
            // 999 is returned when no other linkage uses the same device input address; otherwise
            // the first row's ClosingState is used, and with no ORDER BY, which row comes first is
            // up to the database.
            int closingState = 999;
            string sqlstr = @"select ClosingState from DeviceEventLinkage
                            where DeviceID=@DeviceID and InputAddr=@InputAddr and EventLinkageID<>@EventLinkageID";
            DataTable tb = DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID, InputAddr, EventLinkageID });
            if (tb.Rows.Count > 0)
            {
                closingState = Convert.ToInt32(tb.Rows[0][0]);
            }
            return closingState;
        }

        /// <summary>
        /// 通过设备ID和输入功能获取端口号
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="InFunctionID"></param>
        /// <returns></returns>
        public DataTable GetDevicePortPortNo(int DeviceID, int InFunctionID)
        {
            // DevicePortList is keyed by serial number, so the device ID is resolved through
            // DeviceList; only enabled inputs (InEnable=1) with the requested function are
            // returned, possibly several ports.
            string sqlstr = @"select DevicePortList.PortNo
                            from DevicePortList
                            inner join DeviceList on DevicePortList.DeviceSerialNumber=DeviceList.DeviceSerialNumber
                            where DeviceList.DeviceID=@DeviceID and DevicePortList.InEnable=1 and DevicePortList.InFunctionID=@InFunctionID";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID, InFunctionID });
        }

        /// <summary>
        /// 通过设备ID和端口号获取输入功能
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDevicePortInFunctionID(int DeviceID, int PortNo)
        {
            // The reverse of GetDevicePortPortNo: returns the function assigned to one enabled
            // input port.
            string sqlstr = @"select DevicePortList.InFunctionID
                            from DevicePortList
                            inner join DeviceList on DevicePortList.DeviceSerialNumber=DeviceList.DeviceSerialNumber
                            where DeviceList.DeviceID=@DeviceID and DevicePortList.InEnable=1 and DevicePortList.PortNo=@PortNo";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID, PortNo });
        }

        /// <summary>
        /// 通过设备ID删除联动设置
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public int DeleteEventLinkageToDeviceID(int DeviceID)
        {
            string sqlstr = @"delete DeviceEventLinkage where DeviceID=@DeviceID";
            return DataBaseCom._db.ExecuteNonQuery(sqlstr, new { DeviceID });
        }

        /// <summary>
        /// 通过设备ID获取门联动信息
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDoorEventLinkageByDevID(int DeviceID)
        {
            // Returns the same linkage fields as GetEventLinkageBy, without the Index alias, the
            // ReaderID name or any ordering.
            string sqlstr = @"select DoorNo,InputEvent,InputAddr,OutputEvent,OutputAddr,ExportTime,GenRecord From DeviceEventLinkage where DeviceID=@DeviceID";
            return DataBaseCom._db.ExecuteDataTable(sqlstr, new { DeviceID });
        }
    }
}
