/*
 * Reads and writes an employee's fingerprint records. Both getters load a whole table through
 * DataBaseCom._db.GetAll and pick the first match in memory. Inserts go through FingerInfoDal, and
 * updates go through the shared database object keyed on empid.
 */
using System.Linq;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal.Access684;

namespace QuameNex.Access684.Bll
{
    /// <summary>
	/// FingerInfoBll
	/// </summary>
	public class FingerInfoBll
    {
        #region 实例

        public static FingerInfoBll Instance { get { return SingletonProvider<FingerInfoBll>.Instance; } }

        #endregion
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="empID"></param>
        /// <returns></returns>
        public FingerInfo_ZhiAn Get_ZhiAn(int empID)
        {
            // FirstOrDefault returns null when no row has this EmpID; when several do, the first
            // in load order wins.
            return DataBaseCom._db.GetAll<FingerInfo_ZhiAn>().FirstOrDefault(x => x.EmpID == empID);
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="mod"></param>
        /// <returns></returns>
        public bool Insert(FingerInfo_ZhiAn mod)
        {
            return FingerInfoDal.Instance.InsertCustomIdentity(mod);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="mod"></param>
        /// <returns></returns>
        public int Update(FingerInfo_ZhiAn mod)
        {
            return DataBaseCom._db.Update(mod, "empid");
        }
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="empID"></param>
        /// <returns></returns>
        public QuameNexFingerInfoModel Get(int empID)
        {
            // Here the employee id is compared with UserID, not EmpID.
            return DataBaseCom._db.GetAll<QuameNexFingerInfoModel>().FirstOrDefault(x => x.UserID == empID);
        }
    }
}
