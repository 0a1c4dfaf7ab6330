/*
 * Business layer for the USB scanning device list, reached through one shared instance from
 * SingletonProvider that hands each call to the DeviceScanningListDal singleton. Add and Update
 * return the DAL's count, while both Delete overloads delete by the "deviceid" column and return a
 * JsonMessage string instead of a count.
 */
using System;

using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model.Access684;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// USB扫描设备列表
    /// </summary>
    public class DeviceScanningListBll
    {

        public static DeviceScanningListBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<DeviceScanningListBll>.Instance; }
        }

        public int Add(QuameNex.Access684.Model.DeviceScanningListModel model)
        {
            return DeviceScanningListDal.Instance.Insert(model);
        }

        public int Update(QuameNex.Access684.Model.DeviceScanningListModel model)
        {
            return DeviceScanningListDal.Instance.Update(model);
        }

        public string Delete(string deviceids)
        {
            int result = 0;

            // Each comma-separated piece goes through Convert.ToInt32, which throws on a
            // non-numeric or empty piece such as the middle of "1,,2". With no try/catch here, the
            // exception reaches the caller after the earlier ids have already been deleted.
            string[] arrDeviceIds = deviceids.Split(',');

            string msg = "BatchDelFailed";
            for (int i = 0; i < arrDeviceIds.Length; i++)
            {
                result = DeviceScanningListDal.Instance.Delete(Convert.ToInt32(arrDeviceIds[i]), "deviceid");
                if (result > 0)
                {
                    msg = "BatchDelSuccess";
                }
            }

            // Success and Data come only from the last id's delete, while Message becomes
            // "BatchDelSuccess" as soon as any single delete succeeds.
            return new JsonMessage { Success = result > 0, Data = result.ToString(), Message = msg }.ToString();
        }

        /// <summary>
        /// 删除一条数
        /// </summary>
        /// <param name="keyid"></param>
        /// <returns></returns>
        public string Delete(int keyid)
        {
            int result = 0;
            string msg = "DeleteFailed";

            try
            {
                // A keyid of zero or less skips the DAL call and returns Success false with Data
                // "0".
                if (keyid > 0)
                {
                    result = DeviceScanningListDal.Instance.Delete(keyid, "deviceid");

                    if (result > 0)
                    {
                        msg = "DeleteSuccess";
                    }
                }
            }
            catch (Exception ex)
            {
                // A DAL exception is reported inside the JSON reply, with its text appended to
                // "DeleteFailed", rather than being thrown.
                msg = "DeleteFailed" + ex.Message;
            }

            return new JsonMessage { Success = result > 0, Data = result.ToString(), Message = msg }.ToString();
        }
    }
}
