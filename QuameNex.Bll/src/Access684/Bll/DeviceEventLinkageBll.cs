/*
 * Business-layer facade over DeviceEventLinkageDal for device event linkages. The plain Add,
 * Update and Delete pass the DAL's integer result straight through. The EventLinkage variants run
 * the DAL's duplicate check before inserting or updating. They wrap the affected count in a
 * serialized JsonMessage whose Data is that count and whose Success is true only when it is above
 * zero. The two port lookups read the first cell of a DAL query and return 0 when it yields no
 * rows.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;

namespace QuameNex.Access684.Bll
{
    public class DeviceEventLinkageBll
    {
        public static DeviceEventLinkageBll Instance
        {
            get
            {
                return SingletonProvider<DeviceEventLinkageBll>.Instance;
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        public int Add(DeviceEventLinkageModel model)
        {
            return DeviceEventLinkageDal.Instance.Insert(model);
        }

        /// <summary>
        /// 修改
        /// </summary>
        public int Update(DeviceEventLinkageModel model)
        {
            return DeviceEventLinkageDal.Instance.Update(model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public int Delete(int keyid)
        {
            return DeviceEventLinkageDal.Instance.Delete(keyid);
        }

        /// <summary>
        /// 添加EventLinkage
        /// </summary>
        public string AddEventLinkage(DeviceEventLinkageModel model)
        {
            // Stays 0 when the duplicate check rejects the model, so the JSON then carries Data
            // "0" and Success false.
            int executeCount = 0;
            string message = "AddFailed";
            //查询事件联动是否已存在
            if (DeviceEventLinkageDal.Instance.GetEventLinkageCount(model) > 0)
            {
                message = "事件联动已存在，请重试。";
            }
            else
            {
                //默认设置为不产生记录
                model.GenRecord = false;

                // The second argument names the key column passed to the DAL. Any positive return
                // is treated as success.
                executeCount = DeviceEventLinkageDal.Instance.InsertIdentityBy(model, "eventlinkageid");
                if (executeCount > 0)
                {
                    message = "添加成功";
                }
            }
            // For example, an insert returning 1 gives Data "1", Success true and the success
            // message. A duplicate gives Data "0" and Success false.
            var myJsonMessage = new JsonMessage()
            {
                Data = executeCount.ToString(),
                Message = message,
                Success = (executeCount > 0)
            };
            return myJsonMessage.ToString();

        }

        /// <summary>
        /// 修改EventLinkage
        /// </summary>
        public string UpdateEventLinkage(DeviceEventLinkageModel model)
        {
            int executeCount = 0;
            string message = "UpdateFailed";
            //查询事件联动是否已存在
            if (DeviceEventLinkageDal.Instance.GetEventLinkageCount(model) > 0)
            {
                // The same duplicate check as on add guards the update. A positive count skips the
                // update and leaves executeCount at 0.
                message = "事件联动已存在，请重试。";
            }
            else
            {
                // The update is keyed on the eventlinkageid column, matched against the model's
                // EventLinkageID converted to a string.
                executeCount = DeviceEventLinkageDal.Instance.Update(model, "eventlinkageid", model.EventLinkageID.ToString());
                if (executeCount > 0)
                {
                    message = "UpdateSuccess";
                }
            }
            var myJsonMessage = new JsonMessage()
            {
                Data = executeCount.ToString(),
                Message = message,
                Success = (executeCount > 0)
            };
            return myJsonMessage.ToString();
        }

        /// <summary>
        /// 删除EventLinkage
        /// </summary>
        public string DeleteEventLinkage(int EventLinkageID)
        {
            int executeCount = 0;
            string message = "DeleteFailed";
            //删除
            executeCount = DeviceEventLinkageDal.Instance.Delete(EventLinkageID, "eventlinkageid");
            if (executeCount > 0)
            {
                message = "DeleteSuccess";
            }
            var myJsonMessage = new JsonMessage()
            {
                Data = executeCount.ToString(),
                Message = message,
                Success = (executeCount > 0)
            };
            return myJsonMessage.ToString();
        }

        /// <summary>
        /// 根据DeviceID和InFunctionID获取DevicePort端口指定变量—PortNo 
        /// </summary>
        public int GetDevicePortPortNo(int DeviceID, int InFunctionID)
        {
            int PortNo = 0;

            DataTable dt = DeviceEventLinkageDal.Instance.GetDevicePortPortNo(DeviceID, InFunctionID);
            // An empty result leaves the default of 0. Only the first column of the first row is
            // read, and any further rows are ignored.
            if (dt.Rows.Count > 0)
            {
                PortNo = Convert.ToInt32(dt.Rows[0][0]);
            }
            return PortNo;
        }

        /// <summary>
        /// 根据DeviceID和PortNo获取DevicePort端口指定变量—InFunctionID 
        /// </summary>
        public int GetDevicePortInFunctionID(int DeviceID, int PortNo)
        {
            int InFunctionID = 0;

            DataTable dt = DeviceEventLinkageDal.Instance.GetDevicePortInFunctionID(DeviceID, PortNo);
            if (dt.Rows.Count > 0)
            {
                // Convert.ToInt32 throws if the cell holds DBNull, so a null InFunctionID in the
                // first row surfaces as an exception rather than 0.
                InFunctionID = Convert.ToInt32(dt.Rows[0][0]);
            }
            return InFunctionID;
        }

    }
}
