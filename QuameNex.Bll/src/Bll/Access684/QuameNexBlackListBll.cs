/*
 * Adds and removes blacklist entries and returns the outcome as a JsonMessage string. Add expands
 * a comma-separated card list into one BlackListDal row per card per target device. Delete removes
 * rows by ID through QuameNexBlackListDal. After either change, AddDeviceTask hands the affected
 * device IDs to DeviceTaskBll.SetBlackList. Success needs both a positive database result and a
 * positive SetBlackList result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Dal;
using QuameNex.Dal.Access684;
using QuameNex.Model;
using QuameNex.Model.Access684;
using QuameNex.Common.Provider;

namespace QuameNex.Bll.Access684
{
    /// <summary>
    ///     黑名单管理_Bll
    /// </summary>
    public class QuameNexBlackListBll
    {
        #region 属性实例

        /// <summary>
        ///     调用Bll所需属性
        /// </summary>
        public static QuameNexBlackListBll Instance
        {
            get { return SingletonProvider<QuameNexBlackListBll>.Instance; }
        }

        #endregion

        #region 增删改查方法

        /// <summary>
        /// 添加黑名单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string Add(BlackListModel model)
        {
            var resultNum = 0;
            string message = "AddFailed";
            // The split runs before the try block, so a null CardID throws to the caller. Empty
            // entries are dropped, so "A1,,B2" gives two cards.
            string[] arrCards = model.CardID.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (arrCards.Count() <= 0)
            {
                return (new JsonMessage { Message = message, Success = false }).ToString();
            }

            try
            {
                //判断是总控下发还是单控下发
                var lsDevices = new List<int>();
                // An empty ObjectId, "0" or "undefined" targets every distinct DeviceID in the
                // device list; any other value is parsed as a single device ID.
                if (string.IsNullOrEmpty(model.ObjectId) || model.ObjectId == "0" || model.ObjectId == "undefined")
                {
                    //总控下发，获取所有设备编号
                    var deviceList = QuameNex.Access684.Dal.DeviceListDal.Instance.GetAll();
                    if (deviceList != null && deviceList.Count() > 0) lsDevices.AddRange(deviceList.Select(x => x.DeviceID).Distinct());
                }
                else
                {
                    // A non-numeric ObjectId throws FormatException here, which the catch block
                    // turns into its message text with Success false.
                    lsDevices.Add(Convert.ToInt32(model.ObjectId));
                }
                // The inserts and the device task share one ambient transaction, and it commits
                // only if Complete is reached.
                using (var ts = new TransactionScope(TransactionScopeOption.Required))
                {
                    foreach (var cardKey in arrCards)
                    {
                        //对于一个设备，一个卡片仅添加一条记录，避免重复的记录
                        lsDevices.ForEach(deviceId =>
                        {
                            var blistModel = new BlackListModel()
                            {
                                ObjectId = deviceId.ToString(),
                                CardID = cardKey,
                                Remark = model.Remark,
                                CreateDate = DateTime.Now,
                                CreateBy = LoginUtil._user.KeyId
                            };
                            resultNum = BlackListDal.Instance.InsertIdentityBy(blistModel, "id");
                        });
                        // resultNum holds the value from the last device's insert for this card.
                        // If no devices were found it is still 0, so the method returns failure,
                        // and leaving the using block without Complete rolls back every insert.
                        if (resultNum <= 0)
                        {
                            return (new JsonMessage { Message = message, Success = false }).ToString();
                        }
                    }
                    if (resultNum > 0)
                    {
                        // The same resultNum is reused, so the final success flag reflects
                        // SetBlackList's return rather than the insert count.
                        resultNum = AddDeviceTask(lsDevices);
                        if (resultNum > 0) ts.Complete();
                    }
                }
                if (resultNum > 0) message = "AddSuccessfully";
            }
            catch (Exception e)
            {
                LogHelper.logger.Error(LogHelper.FormatMsgWithTitle("添加黑名单信息错误异常", "args", "Add"), e);
                message = e.Message;
            }
            // The JSON is built after the scope has been disposed; Success is true only if
            // resultNum is positive after the device task.
            return (new JsonMessage { Message = message, Success = resultNum > 0 }).ToString();
        }

        /// <summary>
        /// 删除黑名单
        /// </summary>
        /// <param name="keyids"></param>
        /// <returns></returns>
        public string Delete(string keyids)
        {
            var resultNum = 0;
            string message = "DeleteFailed";

            // A null keyids throws to the caller, because this method has no try block. An input
            // made only of commas returns DeleteFailed.
            string[] arrIds = keyids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (arrIds.Count() <= 0)
            {
                return (new JsonMessage { Message = message, Success = false }).ToString();
            }
            var lsDeviceIds = new List<int>();

            // All blacklist rows are loaded once, and each requested ID is matched against this
            // in-memory list.
            var resultBlackList = QuameNexBlackListDal.Instance.GetAll();

            // Suppress runs the deletes outside any ambient transaction, so skipping Complete does
            // not undo rows already deleted.
            using (var ts = new TransactionScope(TransactionScopeOption.Suppress))
            {
                foreach (var id in arrIds)
                {
                    var found = resultBlackList.FirstOrDefault(t => t.Id == PublicMethod.GetInt(id));
                    // IDs with no matching row are skipped. If none match, resultNum stays 0, no
                    // device task is sent, and DeleteFailed is returned.
                    if (found == null) continue;
                    // The device list can hold the same device more than once when several deleted
                    // rows share an ObjectId.
                    lsDeviceIds.Add(ConvertHelper.ToInt32(found.ObjectId, 0));
                    // Only the result of the last delete remains in resultNum to decide whether
                    // the device task runs.
                    resultNum = QuameNexBlackListDal.Instance.Delete(PublicMethod.GetInt(id), "id");
                }
                if (resultNum > 0) resultNum = AddDeviceTask(lsDeviceIds);
                if (resultNum > 0)
                {
                    ts.Complete();
                }
            }
            if (resultNum > 0) message = "DeleteSuccess";
            return (new JsonMessage { Message = message, Success = resultNum > 0 }).ToString();
        }
        #endregion

        #region Utility Function
        /// <summary>
        /// Success is measured by SetBlackList's return value; callers treat any value above 0 as
        /// success.
        /// </summary>
        private int AddDeviceTask(List<int> listDevices)
        {
            return DeviceTaskBll.Instance.SetBlackList(listDevices);
        }
        #endregion
    }
}
