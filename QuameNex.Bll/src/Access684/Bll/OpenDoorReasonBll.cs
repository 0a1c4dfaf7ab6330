/*
 * Keeps each system user's saved reasons for manual remote door opening. GetAll loads every reason
 * and filters by user in memory. Save looks for an existing matching user-and-reason row and
 * inserts a new one only when none is found.
 */
using System;
using System.Data;
using System.Collections.Generic;

using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model.Access684;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using System.Linq;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 开门原因，当手动远程开门的时候，原因
    /// </summary>
    public class OpenDoorReasonBll
    {

        public static OpenDoorReasonBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<OpenDoorReasonBll>.Instance; }
        }

        /// <summary>
        /// 获取用户的开门原因
        /// </summary>
        /// <param name="sysUserId"></param>
        /// <returns></returns>
        public List<QuameNex.Model.Access684.OpenDoorReason> GetAll(int sysUserId)
        {
            // The whole table is read and filtered by SysUserId in memory, so an unknown user
            // gives an empty list.
            return OpenDoorReasonDal.Instance.GetAll().Where(x => x.SysUserId == sysUserId).ToList();
        }

        /// <summary>
        /// 保存原因
        /// </summary>
        /// <param name="sysUserId"></param>
        /// <param name="reason"></param>
        public void Save(int sysUserId,string reason)
        {
            //不存在时，才添加
            if (OpenDoorReasonDal.Instance.GetWhere(string.Format(" AND SysUserId={0} AND Reason='{1}'",sysUserId,(reason ?? string.Empty).Replace("'", "''"))).FirstOrDefault() == null)
            {
                // The lookup doubled quotes and treated a null reason as empty, but the stored
                // Reason keeps the original value, including null.
                var mod = new QuameNex.Model.Access684.OpenDoorReason();
                mod.SysUserId = sysUserId;
                mod.Reason = reason;

                OpenDoorReasonDal.Instance.InsertIdentityBy(mod, "id");
            }
        }

    }
}
