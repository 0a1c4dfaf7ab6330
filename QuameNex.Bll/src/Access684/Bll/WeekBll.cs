/*
 * Manages week programmes through WeekDal, in the same way as holidays. Add and update refuse a
 * name that another week programme already uses, then write the row. When IsDefault is set they
 * call UpdateOrderData with the row's ID, and they log success through OperateLogBll. Delete
 * removes the week programme and its WeekListDal detail rows in one transaction. Each status
 * method returns a JsonMessage string whose Data is result and whose Success is result > 0.
 */
using System;
using System.Collections.Generic;
using QuameNex.Common;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Common.Provider;
using QuameNex.Bll;
using System.Transactions;
using System.Linq;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 周编程业务类
    /// </summary>
    public class WeekBll
    {
        public static WeekBll Instance
        {
            get { return SingletonProvider<WeekBll>.Instance; }
        }

        /// <summary>
        /// 获取周编程
        /// </summary>
        /// <returns></returns>
        public string WeekJson()
        {
            // Sorts weeks by WeekID in memory. Each week becomes a node with id, text from
            // WeekName, a fixed icon class and its fields under attributes, and JSONhelper
            // serializes the list.
            var List = WeekDal.Instance.GetAll().ToList().OrderBy(n => n.WeekID);
            return JSONhelper.ToJson(List.Select(n => new { id = n.WeekID, text = n.WeekName, iconCls = "icon-bullet_green", attributes = new { n.WeekID, n.WeekName, n.WeekCode, n.Remark, n.IsDefault } }));
        }

        public int Add(WeekModel model)
        {
            return WeekDal.Instance.Insert(model);
        }
        public int Update(WeekModel model)
        {
            return WeekDal.Instance.Update(model);
        }
        public int Delete(int keyid)
        {
            return WeekDal.Instance.Delete(keyid);
        }


        /// <summary>
        /// 周编程名称是否重复
        /// </summary>
        public bool HasWeekBy(string WeekName, int WeekID = 0)
        {
            // Scans the whole table for an exact name match and ignores the row whose WeekID is
            // passed, so updating week 2 without renaming it does not clash with itself.
            return WeekDal.Instance.GetAll().ToList().Any(n => n.WeekName == WeekName && n.WeekID != WeekID);
        }

        /// <summary>
        /// 添加周编程
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddWeek(WeekModel model)
        {
            int result = 0;
            string message = "AddFailed";

            model.WeekCode = 1;
            //验证重复
            if (HasWeekBy(model.WeekName, 0))
            {
                message = "周编程名称已存在";
            }
            else
            {
                // The WeekCode from GetMaxWeekCode overrides the 1 set above, but only when the
                // name is free.
                model.WeekCode = WeekDal.Instance.GetMaxWeekCode();
                result = WeekDal.Instance.InsertIdentityBy(model, "weekid");

                if (model.IsDefault)
                {
                    // Receives the insert's return value as the new week's ID. This call runs
                    // whenever IsDefault is true, before result is tested.
                    WeekDal.Instance.UpdateOrderData(result);
                }

                if (result > 0)
                {
                    message = "添加成功";
                    OperateLogBll.Log("添加周编程", model.WeekName, OperationType.Add);
                }
            }

            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 修改周编程
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateWeek(WeekModel model)
        {
            int result = 0;
            string message = "UpdateFailed";

            //验证重复
            if (HasWeekBy(model.WeekName, model.WeekID))
            {
                message = "周编程名称已存在";
            }
            else
            {
                // Rows are matched on weekid against model.WeekID; a return of 0 keeps
                // UpdateFailed and Success false.
                result = WeekDal.Instance.Update(model, "weekid", model.WeekID.ToString());

                if (model.IsDefault)
                {
                    // On update, the default flag passes the existing WeekID rather than an insert
                    // result.
                    WeekDal.Instance.UpdateOrderData(model.WeekID);
                }
                if (result > 0)
                {
                    OperateLogBll.Log("修改周编程", model.WeekName, OperationType.Update);
                    message = "UpdateSuccess";
                }
            }

            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 删除周编程
        /// </summary>
        /// <param name="WeekID"></param>
        /// <returns></returns>
        public string DeleteWeek(int WeekID)
        {
            int result = 0;
            string message = "DeleteFailed";
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    // Detail rows are deleted only after the week row itself was removed, and
                    // Complete is reached only in that case. A return of 0 ends the scope
                    // uncommitted and leaves the message at DeleteFailed.
                    result = WeekDal.Instance.Delete(WeekID, "weekid");

                    if (result > 0)
                    {
                        WeekListDal.Instance.DeleteWeekListBy(WeekID);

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
        /// 获取全部周编程
        /// </summary>
        /// <returns></returns>
        public IEnumerable<WeekModel> GetWeek()
        {
            return WeekDal.Instance.GetAll();
        }
    }        
}
