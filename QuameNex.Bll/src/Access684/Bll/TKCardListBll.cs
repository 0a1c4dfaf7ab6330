/*
 * Manages card authorisation rows per device: lookups, an upsert keyed on device and card number,
 * and deletes by card, device or row ID. Query filters are built as text fragments beginning with
 * AND. Card numbers go through EscapeSql, and device IDs are formatted as integers. UpdateCardList
 * updates when exactly one row matches; otherwise it clears any matches and inserts.
 */
using System;
using System.Collections.Generic;
using QuameNex.Common.Data;
using QuameNex.Model;
using QuameNex.Dal;
using QuameNex.Common;
using System.Linq;
using QuameNex.Common.Provider;
using System.Transactions;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 卡人员授权信息业务类
    /// </summary>
    public class TKCardListBll
    {
        public static TKCardListBll Instance
        {
            get { return SingletonProvider<TKCardListBll>.Instance; }
        }

        /// <summary>
        /// 获取授权信息。
        /// </summary>
        public IEnumerable<TKCardListModel> GetWhere(string where)
        {
            return TKCardListDal.Instance.GetWhere(where);
            
        }

        /// <summary>
        /// 卡号是否重复
        /// </summary>
        public bool HasCardGroupBy(string CardNo)
        {
            // Loads every card row and compares CardNo exactly, across all devices.
            return TKCardListDal.Instance.GetAll().ToList().Any(n => n.CardNo == CardNo);
        }

        /// <summary>
        /// 修改授权信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateCardList(TKCardListModel model)
        {
            int result = 0;
            string message = "AddFailed";

            // For device 3 and card A'7 the filter becomes AND DeviceID=3 AND CardNo='A''7'.
            List<TKCardListModel> Models = GetWhere(string.Format(" AND DeviceID={0} AND CardNo='{1}'", model.DeviceID, EscapeSql(model.CardNo))).ToList();
            // With exactly one match, its id is copied onto the model so that Update writes that
            // row. The message switches from AddFailed to UpdateFailed because this path is an
            // update.
            if (Models.Count == 1)
            {
                message = "UpdateFailed";


                model.ID = Models[0].ID;

                result = TKCardListDal.Instance.Update(model, "id", model.ID.ToString());

                if (result > 0)
                {
                    message = "UpdateSuccess";
                }
            }
            else
            {
                //出现大于1的情况则删除数据
                if (Models.Count > 1)
                {
                    // Two or more matching rows are all deleted before the insert below, so the
                    // new row replaces them; zero matches go straight to the insert.
                    TKCardListDal.Instance.DeleteWhere(string.Format(" AND CardNo='{0}' AND DeviceID={1}", EscapeSql(model.CardNo), model.DeviceID));

                }

                // The return of InsertIdentityBy is reported as Data, and a positive value counts
                // as success.
                result = TKCardListDal.Instance.InsertIdentityBy(model, "id");

                if (result > 0)
                {
                    message = "AddSuccess";
                }
            }
         
      

            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 删除人员信息-卡
        /// </summary>
        /// <param name="cardNo"></param>
        /// <param name="devId"></param>
        public void Delete(string cardNo, int devId)
        {
            TKCardListDal.Instance.DeleteWhere(string.Format(" AND CardNo='{0}' AND DeviceID={1}", EscapeSql(cardNo), devId));
        }

        /// <summary>
        /// Removes every card row for the given device.
        /// </summary>
        public void ClearDevice(int devId)
        {
            TKCardListDal.Instance.DeleteWhere(string.Format(" AND DeviceID={0}", devId));
        }


        /// <summary>
        /// 删除人员信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string DeleteGroup(int ID)
        {
            int result = 0;
            string message = "DeleteFailed";

            // The row is deleted by ID inside a transaction that is completed only when Delete
            // returns a positive value.
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    TKCardListModel model = TKCardListDal.Instance.Get(ID.ToString(), "ID");

                    result = TKCardListDal.Instance.Delete(ID, "ID");

                    if (result > 0)

                    {
                        message = "DeleteSuccess";

                      
                        ts.Complete();
                    }
                }
                catch (Exception ex)
                {
                    message = "DeleteFailed" + ex.Message;
                }
            }

            return new JsonMessage { Data = result.ToString(), Message = message, Success = result > 0 }.ToString();
        }

        /// <summary>
        /// 卡授权组
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TKCardListModel> GetAll()
        {
            return TKCardListDal.Instance.GetAll();
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so that a card number stays inside its quoted SQL literal:
            // O'1 becomes O''1. A null value is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
