/*
 * Manages holiday programmes through HolidayDal and returns JSON status strings to callers. Add
 * and update first reject a name that another holiday already uses. They then write the row and,
 * when the model is marked default, pass its ID to UpdateOrderData; a successful write is logged
 * through OperateLogBll. Delete removes the holiday and its HolidayListDal detail rows inside one
 * transaction. Each status method puts result in Data and reports Success as result > 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Common.Provider;
using QuameNex.Bll;
using System.Transactions;
using System.Data;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 假日业务类
    /// </summary>
    public class HolidayBll
    {
        public static HolidayBll Instance
        {
            get { return SingletonProvider<HolidayBll>.Instance; }
        }

        /// <summary>
        /// Sorts holidays by HolidayID in memory. Each holiday becomes a node with id, text taken
        /// from its name, a fixed icon class and its main fields under attributes, and JSONhelper
        /// serializes the list.
        /// </summary>
        public string HolidayJson()
        {
            var List = HolidayDal.Instance.GetAll().ToList().OrderBy(n => n.HolidayID);
            return JSONhelper.ToJson(List.Select(n => new { id = n.HolidayID, text = n.HolidayName, iconCls = "icon-bullet_green", attributes = new { n.HolidayID, n.HolidayName, n.HolidayCode, n.Remark, n.IsDefault } }));
        }

        public int Add(HolidayModel model)
        {
            return HolidayDal.Instance.Insert(model);

        }
        public int Update(HolidayModel model)
        {
            return HolidayDal.Instance.Update(model);
        }
        public int Delete(int keyid)
        {
           return HolidayDal.Instance.Delete(keyid);
        }

        /// <summary>
        /// 假日编程名称是否重复
        /// </summary>
        public bool HasHolidayBy(string HolidayName, int HolidayID = 0)
        {
            // Loads every holiday and compares names exactly in memory, skipping rows whose ID
            // equals HolidayID. Updating holiday 5 while keeping its own name finds no clash; the
            // default 0 compares against every row with a nonzero ID.
            return HolidayDal.Instance.GetAll().ToList().Any(n => n.HolidayName == HolidayName && n.HolidayID != HolidayID);
        }

        /// <summary>
        /// 添加假日编程
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddHoliday(HolidayModel model)
        {
            int result = 0;
            string message = "AddFailed";
     


            model.HolidayCode = 1;
            //验证重复
            if (HasHolidayBy(model.HolidayName, 0))
            {
                message = "假日编程名称已存在";
            }
            else
            {
                // The value from GetMaxHolidayCode replaces the 1 set above only when the name is
                // free. InsertIdentityBy's return is then used as the new row's ID, both for
                // UpdateOrderData and for Data.
                model.HolidayCode = HolidayDal.Instance.GetMaxHolidayCode();
                result = HolidayDal.Instance.InsertIdentityBy(model, "holidayid");

                // UpdateOrderData runs whenever IsDefault is true, before result is tested.
                if (model.IsDefault)
                {
                    HolidayDal.Instance.UpdateOrderData(result);
                }

                if (result > 0)
                {
                    OperateLogBll.Log("添加假日编程", model.HolidayName, OperationType.Add);

                    message = "添加成功";
                }

            }
            // Data holds the new ID or 0. Message stays "AddFailed" or the duplicate text unless
            // the insert returned a positive value.
            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 修改假日编程
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateHoliday(HolidayModel model)
        {
            int result = 0;
            string message = "UpdateFailed";
            //验证重复
            if (HasHolidayBy(model.HolidayName, model.HolidayID))
            {
                message = "假日编程名称已存在";
            }
            else
            {
                // Writes by the holidayid column matched to model.HolidayID; a return of 0 keeps
                // the UpdateFailed message and Success false.
                result = HolidayDal.Instance.Update(model, "holidayid", model.HolidayID.ToString());

                if (model.IsDefault)
                {
                    HolidayDal.Instance.UpdateOrderData(model.HolidayID);
                }
                if (result > 0)
                {
                    OperateLogBll.Log("修改假日编程", model.HolidayName, OperationType.Update);
                    message = "UpdateSuccess";
                }

            }
            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 删除假日编程
        /// </summary>
        /// <param name="HolidayID"></param>
        /// <returns></returns>
        public string DeleteHoliday(int HolidayID)
        {
            int result = 0;
            string message = "DeleteFailed";

            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    // The holiday row is deleted first. Its detail rows are removed and Complete
                    // is called only when that delete returned a positive value; a return of 0
                    // ends the scope uncommitted and the message stays DeleteFailed.
                    result = HolidayDal.Instance.Delete(HolidayID, "holidayid");

                    if (result > 0)
                    {
                        HolidayListDal.Instance.DeleteHolidayListBy(HolidayID);

                        message = "DeleteSuccess";

                        ts.Complete();
                    }
                }
                catch (Exception ex)
                {
                    // The scope rolled back, so result is reset and Success is false.
                    result = 0;
                    message = "DeleteFailed" + ex.Message;
                }
            }

            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 获取全部假日编程
        /// </summary>
        /// <returns></returns>
        public IEnumerable<HolidayModel> GetAll()
        {
            return HolidayDal.Instance.GetAll();
        }
    }
}
