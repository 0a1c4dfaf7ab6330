/*
 * Business layer for per-day duty schedules. Queries, paging, counts, deletes and conflict checks
 * go to EmpDutyDayDal, while inserts and updates go through DataBaseCom._db keyed on DutyID.
 * IsInDuty combines records from DeviceRecordSDal with EmpDutyDayDal's per-card duty check to
 * decide whether a swipe may pass.
 */
using System.Collections.Generic;
using System;
using QuameNex.Common.Provider;
using System.Data;
using QuameNex.Common.Data;
using QuameNex.Access684.Model;
using QuameNex.Dal.Access684;
using QuameNex.Access684.Dal;

namespace QuameNex.Bll.Access684
{
    /// <summary>
    /// 按天排班Bll层
    /// </summary>
    public class EmpDutyDayBll
    {
        /// <summary>
        /// 单列实例
        /// </summary>
        public static EmpDutyDayBll Instance
        {
            get { return SingletonProvider<EmpDutyDayBll>.Instance; }
        }

        public IEnumerable<EmpDutyDayMode> GetAll()
        {
            return EmpDutyDayDal.Instance.GetAll();
        }

        /// <summary>
        /// Sorts by DutyID descending unless the caller names another field and direction.
        /// </summary>
        public IEnumerable<EmpDutyMode> GetPage(int page, int pageSize, string where
            , string orderField = "DutyID", string orderType = "desc")
        {
            return EmpDutyDayDal.Instance.GetPage(page, pageSize, where, orderField, orderType);
        }

        public int Count(string where)
        {
            return EmpDutyDayDal.Instance.Count(where);
        }
        /// <summary>
        /// 获取员工排班信息
        /// </summary>
        /// <param name="where">查询条件</param>
        /// <returns></returns>
        public DataTable GetEmpDuty(string where)
        {
            return EmpDutyDayDal.Instance.GetEmpDuty(where);
        }

        public int Edit(EmpDutyDayMode mod)
        {
           return DataBaseCom._db.Update(mod, "DutyID");
        }

        public int Delete(int id)
        {
            return EmpDutyDayDal.Instance.DeleteWhere(string.Format(" and DutyID = {0}", id));
        }

        public int Add(EmpDutyDayMode mod)
        {
            return DataBaseCom._db.InsertIdentityBy(mod,"DutyID");
       }

        /// <summary>
        /// 指定考勤门不允许其他人再刷之后通行
        /// </summary>
        public bool IsInDuty(QuameNex.Model.ReadMonitorModel mod)
        {
           bool isInDuty = true;
           // One less than CardNum is passed along with the device SN, so "3" passes 2. A
           // non-numeric value becomes 0 and passes -1.
           int cardNum = QuameNex.Common.ConvertHelper.ToInt32(mod.CardNum, 0) - 1;
           // Every returned record's card must be on duty. The loop does not stop early, but a
           // single miss already fixes the result as false.
           foreach (var record in  DeviceRecordSDal.Instance.GetTopList(cardNum, mod.SN))
           {
               if (!EmpDutyDayDal.Instance.IsInDuty(record.Cardid))
               {
                   isInDuty = false;
               }
           }
            
           // The swiping card is checked as well, so when no records come back the result rests on
           // this card alone.
           if (!EmpDutyDayDal.Instance.IsInDuty(mod.CardID))
           {
               isInDuty = false;
           }
            return isInDuty;
       }

       public bool IsConflicted(EmpDutyDayMode mod)
       {
           return EmpDutyDayDal.Instance.IsConflicted(mod);
       }

       
    }
}
