/*
 * Saves, deletes and lists time intervals through one shared TimeIntervalDal instance, filtering
 * either by device and door number or by device and category. The door-based Save stamps each
 * interval with the door's device, door number, the current user and the time. It treats an empty
 * list as clearing that door's intervals.
 */
using System;
using QuameNex.Model;
using System.Collections.Generic;
using QuameNex.Dal.Access684;
using QuameNex.Common;
using QuameNex.Model.Access684;
using QuameNex.Access684.Dal;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Access684.Model;

namespace QuameNex.Bll.Access684
{
    public class TimeIntervalBll
    {
        /// <summary>
        /// 单列实例
        /// </summary>
        public static TimeIntervalBll Instance
        {
            get { return SingletonProvider<TimeIntervalBll>.Instance; }
        }

        readonly TimeIntervalDal dal = TimeIntervalDal.Instance;

        /// <summary>
        /// An empty list is skipped. Any exception from saving is rethrown to the caller.
        /// </summary>
        public void Save(List<TimeIntervalModel> listModel)
        {
            try
            {
                if (listModel.Count > 0)
                {
                    dal.Save(listModel);
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Save(int doorId, List<TimeIntervalModel> listModel)
        {
            try
            {
                var oldDoorEntity = DoorListDal.Instance.Get(doorId.ToString(), "doorid");
                // An unknown door ends the call quietly; nothing is saved or deleted.
                if (oldDoorEntity == null) return;

                if (listModel.Count > 0)
                {
                    // Device and door come from the stored door rather than the caller's items, so
                    // the intervals always match the door looked up by doorId.
                    listModel.ForEach(item =>
                   {
                       item.DeviceID = oldDoorEntity.DeviceID;
                       item.DoorNo = oldDoorEntity.DoorNo;
                       item.CreateBy = LoginUtil._user.KeyId;
                       item.CreateDate = DateTime.Now;
                   });

                    dal.Save(listModel);
                }
                else
                {
                    // An empty list removes every interval of this door, so saving nothing clears
                    // it.
                    Delete(oldDoorEntity.DeviceID, oldDoorEntity.DoorNo);
                }
            }
            catch (Exception ex)
            {

                throw;
            }
        }

        public void Delete(int deviceId, int doorNo)
        {

            // Both ints are written as quoted values; for example, device 3 and door 1 give
            // DeviceID ='3' and DoorNo='1'.
            dal.DeleteWhere(" and DeviceID ='" + deviceId + "' and DoorNo='" + doorNo + "'");

        }

        public IEnumerable<TimeIntervalModel> GetList(int deviceId, int doorNo)
        {
            return dal.GetAll(" and DeviceID ='" + deviceId + "' and DoorNo='" + doorNo + "'");
        }

        public IEnumerable<TimeIntervalModel> GetListByDeviceId(int deviceId, int category)
        {
            // Filters on Category instead of DoorNo, returning intervals across all doors of the
            // device.
            return dal.GetAll(" and DeviceID ='" + deviceId + "' and Category='" + category + "'");

        }
    }
}
