/*
 * Stores anti-passback groups: each save writes a set of device/direction rows under one GroupID
 * inside a transaction, then asks DeviceTaskBll to clear and re-send anti-passback settings for
 * the affected devices. Add gives the rows a new GroupID equal to the table's maximum plus one,
 * Update replaces every row of an existing group, and Delete removes a single row by id. Each of
 * these three returns a JsonMessage serialized to a string. Its Message carries a result key or an
 * error text, and Success reflects whether the last database call returned a positive count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuameNex.Model;
using QuameNex.Dal.Access684;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using System.Data;
using System.Transactions;

namespace QuameNex.Bll.Access684
{
    public class AntiPassbackBll
    {

        /// <summary>
        /// Shared instance obtained from SingletonProvider; callers go through this rather than
        /// constructing the class.
        /// </summary>
        public static AntiPassbackBll Instance
        {
            get { return SingletonProvider<AntiPassbackBll>.Instance; }
        }
        /// <summary>
        /// 添加 (反潜)
        /// </summary>
        public string Add(List<AntiPassbackModel> listSaveData)
        {
            int result = 0;
            string message = "AddFailed";
            // A valid group needs at least two rows, no row with GroupID 0, at least one row with
            // Direction "1" and at least one with Direction "2"; anything else fails before the
            // database is touched.
            if (listSaveData.Count <= 1 || listSaveData.Any(t => t.GroupID == 0) || !listSaveData.Any(t => t.Direction == "2") || !listSaveData.Any(t => t.Direction == "1"))
            {
                return new JsonMessage() { Message = message, Success = false }.ToString();
            }
            // Distinct device ids, parsed with ConvertHelper.ToInt32 and defaulting to 0, kept for
            // the device task refresh after the commit.
            var list = listSaveData.Select(t => ConvertHelper.ToInt32(t.DeviceID, 0)).Distinct().ToList();
            string sql = "select max(GroupID) from AntiPassback";
            string streixh = DataBaseCom._db.ExecuteFiledValue(sql);
            int groupId = 0;
            // An empty table yields an empty max, so numbering starts at 1; otherwise a max of 4
            // gives a new GroupID of 5. Whatever GroupID the rows arrived with is overwritten in
            // the loop below.
            if (string.IsNullOrEmpty(streixh))
            {
                groupId = 1;
            }
            else
            {
                groupId = ConvertHelper.ToInt32(streixh, 0) + 1;
            }
            listSaveData.ForEach(item => 
            {
                item.CreateDate = DateTime.Now;
                item.CreateBy = LoginUtil._user.KeyId;
                item.GroupID = groupId;
            });
            try
            {
                // The rows are written together: a failed insert rolls back those before it.
                using (TransactionScope ts = new TransactionScope())
                {
                    foreach (var item in listSaveData)
                    {
                        result = AntiPassbackDal.Instance.InsertIdentityBy(item, "id");
                        if (result <= 0)
                        {
                            // Returning here leaves the scope without Complete, so disposing it
                            // rolls the transaction back.
                            return new JsonMessage() { Message = message, Success = false }.ToString();
                        }
                    }
                    ts.Complete();
                }
                // Device tasks are refreshed only after the commit, clearing existing
                // anti-passback settings before setting the new ones.
                DeviceTaskBll.Instance.DeleteAntiPassback(list);
                DeviceTaskBll.Instance.SetAntiPassback(list);
                // result holds the return of the last insert; every earlier insert was already
                // checked to be positive.
                if (result > 0)
                {
                    message = "AddSuccessfully";
                }
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                result = 0;
                // An exception from the device task calls arrives after the commit, so the rows
                // stay saved while the reply reports failure with the exception text.
                message = ex.Message;
            }
            return new JsonMessage() { Message = message, Success = result > 0 }.ToString();
        }
        /// <summary>
        /// 修改 (反潜)
        /// </summary>
        public string Update(List<AntiPassbackModel> listSaveData)
        {
            int result = 0;
            string message = "EditFailed";
            if (listSaveData.Count <= 1 || listSaveData.Any(t => t.GroupID == 0) || !listSaveData.Any(t => t.Direction == "2") || !listSaveData.Any(t => t.Direction == "1"))
            {
                return new JsonMessage() { Message = message, Success = false }.ToString();
            }
            // The group is identified by the first row's GroupID, and the loop below stamps it
            // onto every row.
            var groupId = listSaveData[0].GroupID;
            string sql = $"select distinct DeviceID from AntiPassback where GroupID ={groupId}";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql);
            List<int> oldGroupDeviceIds = new List<int>();
            foreach (DataRow row in dt.Rows)
            {
                oldGroupDeviceIds.Add(ConvertHelper.ToInt32(row[0],0));
            }
            // Devices to reconfigure are the new rows' devices followed by those the group had
            // before, e.g. new {4,5} and old {3,4} give 4, 5, 3.
            var list = listSaveData.Select(t => t.DeviceID).Distinct().Union(oldGroupDeviceIds).ToList();
            listSaveData.ForEach(item =>
            {
                item.CreateDate = DateTime.Now;
                item.CreateBy = LoginUtil._user.KeyId;
                item.GroupID = groupId;
            });
            try
            {
                // The whole group is deleted and reinserted, so row ids change on every edit. A
                // failed insert rolls back the delete and the rows before it.
                using (TransactionScope ts = new TransactionScope())
                {
                    AntiPassbackDal.Instance.DeleteBygroupId(listSaveData[0].GroupID);
                    foreach (var item in listSaveData)
                    {
                        result = AntiPassbackDal.Instance.InsertIdentityBy(item, "id");
                        if (result <= 0)
                        {
                            return new JsonMessage() { Message = message, Success = false }.ToString();
                        }
                    }
                    ts.Complete();
                }
         
                // Devices that belonged to the group before the edit have their settings cleared,
                // then the whole union of old and new devices is sent settings again.
                DeviceTaskBll.Instance.DeleteAntiPassback(oldGroupDeviceIds);
                DeviceTaskBll.Instance.SetAntiPassback(list);
                if (result > 0)
                {
                    message = "EditSuccessfully";
                }
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                result = 0;
                message = ex.Message;
            }
            return new JsonMessage() { Message = message, Success = result > 0 }.ToString();
        }
        /// <summary>
        /// 删除  (反潜)
        /// </summary>
        public string Delete(int keyid)
        {
            int result = 0;
            string message = "DeleteFailed";
            if (keyid > 0)
            {
                // The row is loaded before deleting so its GroupID and DeviceID are still
                // available afterwards.
                var model = AntiPassbackDal.Instance.Get(keyid.ToString(), "Id");
                // Deletion is refused while any AntiPassArea row references this row's group; the
                // message says subordinate area data exists.
                if (AntiPassAreaDal.Instance.CountWhere(" and groupid =" + model.GroupID) > 0)
                {
                    message = "有下级区域数据，不能删除。";
                    return new JsonMessage() { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
                }
                result = AntiPassbackDal.Instance.Delete(keyid, "id");
                List<int> list = new List<int>();
                list.Add(model.DeviceID);
                if (result > 0)
                {
                    // Only this row's device is refreshed, and only when its id is positive.
                    if (model.DeviceID > 0)
                    {
                        DeviceTaskBll.Instance.DeleteAntiPassback(list);
                        DeviceTaskBll.Instance.SetAntiPassback(list);
                    }
                    message = "DeleteSuccess";
                }
            }
            // A keyid of zero or less skips everything and returns DeleteFailed with Data "0".
            return new JsonMessage() { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }
        /// <summary>
        /// 获得DataTable
        /// </summary>
        public DataTable GetDataTable(int DeviceID)
        {
            // Passes the device id straight to the data layer.
            return AntiPassbackDal.Instance.GetDataTable(DeviceID);
        }
    }
}
