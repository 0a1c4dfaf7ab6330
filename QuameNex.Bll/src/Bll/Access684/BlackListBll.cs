/*
 * Adds and deletes blacklist rows for card numbers, then queues a blacklist task for the devices
 * involved through DeviceTaskBll.SetBlackList. Add copies each comma-separated card to one chosen
 * device or to every device, inside a required transaction. That transaction commits only when the
 * inserts and the task step both report a positive result. Delete first loads every blacklist row,
 * uses that snapshot to find each id's device, deletes the row, and then queues tasks for the
 * devices it collected. Both methods return a serialized JsonMessage whose Success is true when
 * the final result is above 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Access684.Dal;
using QuameNex.Common;
using QuameNex.Dal.Access684;
using QuameNex.Model;
using QuameNex.Model.Access684;
using QuameNex.Access684.Bll;
using System.Transactions;

namespace QuameNex.Bll.Access684
{
    public class BlackListBll
    {
        public static BlackListBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<BlackListBll>.Instance; }
        }

        /// <summary>
        /// 添加一条黑名单信息，并返回
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string Add(BlackListModel model)
        {
            // Holds the last insert id, and later the task step's result; Success is decided by
            // result > 0.
            int result = 0;
            string message = "AddFailed";

            // Empty entries are dropped, so "A1,,B2," gives ["A1","B2"], and an input of only
            // commas returns failure at once.
            string[] arryCustNo = model.CardID.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (arryCustNo.Count() <= 0)
            {
                return new JsonMessage { Message = message, Success = false }.ToString();
            }

            try
            {

                List<int> listDeviceids = new List<int>();//所有下发黑名单设备的ID集合

                // An empty ObjectId, "0" or "undefined" means every device; otherwise ObjectId
                // must be a numeric device id. A non-numeric value throws in Convert.ToInt32, and
                // the catch below turns the exception text into the message.
                if (string.IsNullOrEmpty(model.ObjectId) || model.ObjectId == "0" || model.ObjectId == "undefined")
                {
                    //获取默认的设备列表
                    var listDevice = DeviceListDal.Instance.GetAll();
                    if (listDevice != null && listDevice.Count() > 0)
                    {
                        listDeviceids.AddRange(listDevice.Select(t => t.DeviceID).Distinct());
                    }


                }
                else
                {
                    listDeviceids.Add(Convert.ToInt32(model.ObjectId));
                }

                // The inserts share one transaction, so nothing persists unless Complete is
                // reached.
                using (TransactionScope scope=new TransactionScope(TransactionScopeOption.Required))
                {
                    foreach (string item in arryCustNo)
                    {
                        // One row is inserted per card and device, so 2 cards on 3 devices give 6
                        // rows. Each insert overwrites result, so the check below sees only the
                        // last device's insert.
                        listDeviceids.ForEach(deviceId =>
                        {
                            BlackListModel blacklist = new BlackListModel()
                            {
                                ObjectId = deviceId.ToString(),
                                CardID = item,
                                Remark = model.Remark,
                                CreateDate = DateTime.Now,
                                CreateBy = LoginUtil._user.KeyId
                            };
                            result = BlackListDal.Instance.InsertIdentityBy(blacklist, "id");
                        });

                        if (result <= 0)
                        {
                            // Returning here disposes the scope without Complete, so the rows
                            // inserted so far in this transaction roll back.
                            return new JsonMessage { Message = message, Success = false }.ToString();
                        }

                    }

                    //添加后修改下发设备记录
                    if (result > 0)
                    {
                        // The task result replaces the insert id, so the commit and the reported
                        // success both depend on the queued device task.
                        result = AddDeviceTask(listDeviceids);

                        if (result > 0) scope.Complete();

                    }

                }
               
                if (result>0)
                {
                    message = "AddSuccessfully"; ;
                }

            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(LogHelper.FormatMsgWithTitle("添加黑名单信息错误异常",
                    "args","Add"), ex);
                message = ex.Message;
            }

            return new JsonMessage { Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 批量删除黑名单信息，删除成功返回true，失败返回false
        /// </summary>
        /// <param name="keyids"></param>
        /// <returns></returns>
        public string Delete(String keyids)
        {
            int result = 0;
            string message = "DeleteFailed";

            string[] strIds = keyids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (strIds.Count() <= 0)
            {
                return new JsonMessage
                {
                    Message = message,
                    Success = false
                }.ToString();
            }

            List<int> listDeviceId = new List<int>();//所有下发的记录设备ID

            // The snapshot is taken before any delete, so each id's device can still be found
            // after its row is gone.
            var getAll = QuameNex.Dal.Access684.BlackListDal.Instance.GetAll();

            // Suppress runs these deletes outside any ambient transaction.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                foreach (var item in strIds)
                {
                    // Each deleted row's device is recorded first, because it is looked up in the
                    // list loaded before the deletes; an id missing from that list is skipped.
                    var found = getAll.FirstOrDefault(t => t.Id == PublicMethod.GetInt(item));
                    if (found == null) continue;
                    // A non-numeric ObjectId becomes device 0. The same device can appear once per
                    // deleted row.
                    listDeviceId.Add(ConvertHelper.ToInt32(found.ObjectId, 0));
                    result = QuameNex.Dal.Access684.BlackListDal.Instance.Delete(PublicMethod.GetInt(item), "id");
                }
                // This runs even when no id was found, with an empty device list. Its result
                // replaces the delete result, so Success reflects only the task step.
                result = AddDeviceTask(listDeviceId);

                if (result > 0) scope.Complete();

            }

            if (result > 0)
            {
                message = "DeleteSuccess";
            }
            return new JsonMessage { Message = message, Success = result > 0 }.ToString();
        }


        /// <summary>
        /// 添加黑名单的下发记录
        /// </summary>
        /// <param name="listDevices"></param> 
        /// <returns></returns>
        private int AddDeviceTask(List<int> listDevices)
        {
            var info = DeviceTaskBll.Instance.SetBlackList(listDevices);
            return info;
        }

        /// <summary>
        /// 获取所有的黑名单记录
        /// </summary>
        /// <returns></returns>
        public List<BlackListModel> GetAllList()
        {
            // Materializes every blacklist row from the data layer into a list.
            return BlackListDal.Instance.GetAll().ToList();
        }
    }
}
