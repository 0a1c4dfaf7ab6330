/*
 * Business access to visitor synchronization records. SaveOrUpdate validates a card id and group
 * id before passing them to VisitorSynchronizeDal. Remove finds the newest add record for a card,
 * deletes that visitor and returns its group id. The instance is created lazily under a lock taken
 * on every access.
 */
using System;
using System.Linq;
using QuameNex.Common;
using QuameNex.Dal.TK;
using QuameNex.Model;

namespace QuameNex
{
    public class VisitorSynchronizeBll
    {
        private static VisitorSynchronizeBll _instance = null;

        private static readonly object SynObject = new object();

        public static VisitorSynchronizeBll Instance
        {

            get
            {
                lock (SynObject)
                {
                    // The lock makes first creation happen once even with concurrent callers;
                    // later calls still take the lock but only return the stored instance.
                    return _instance ?? (_instance = new VisitorSynchronizeBll());
                }
            }
        }

        /// <summary>
        /// 保存或修改一个访客的结束操作信息
        /// </summary>
        /// <param name="cardID"></param>
        /// <param name="dgmId"></param>
        /// <param name="pDTime"></param>
        public void SaveOrUpdate(string cardID, string dgmId, string pDTime)
        {
            int depgroupId = dgmId.ToInt32();
            // An empty card id, or a group id that converts to zero or less, is rejected with both
            // values in the exception message. The original dgmId string, not the converted
            // number, is what reaches the DAL.
            if (string.IsNullOrEmpty(cardID) || depgroupId <= 0)
            {
                throw new ArgumentNullException(string.Format("cardID={0},dgmID={1}", cardID, depgroupId));
            }
            try
            {
                VisitorSynchronizeDal.Instance.SaveOrUpdate(cardID, dgmId, pDTime);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int Remove(string cardID)
        {
            try
            {
                if (string.IsNullOrEmpty(cardID))
                {
                    throw new ArgumentNullException(string.Format("cardID={0}", cardID));
                }
                var models = VisitorSynchronizeDal.Instance.GetWhere(" and CardID ='" + cardID.Replace("'", "''") + "' and SynchronizeType = 'add'");
                var model = new VisitorSynchronizeModel();
                if (models != null && models.Count() > 0)
                {
                    // When a card has several add records, the one with the highest VisitorID is
                    // used.
                    model = models.OrderByDescending(t => t.VisitorID).FirstOrDefault();
                }
                // That visitor is deleted only when its group id is positive, and that id is
                // returned; otherwise nothing is deleted and 0 is returned.
                if (model != null && model.dgmID > 0)
                {
                    VisitorSynchronizeDal.Instance.DeleteVisitor(model.VisitorID);
                    return model.dgmID.ToInt32();
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
