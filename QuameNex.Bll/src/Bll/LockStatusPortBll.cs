/*
 * Singleton wrapper over LockStatusPortDal. It reads all lock status ports ordered by DoorNo and
 * hands an updated list back to the DAL.
 */
using QuameNex.Dal;

namespace QuameNex.Bll
{
    using System.Collections.Generic;
    using System.Linq;

    using QuameNex.Common.Provider;
    using QuameNex.Model;

    /// <summary>
    ///  LockStatusPort数据操作
    /// </summary>
    public class LockStatusPortBll
    {
        /// <summary>
        /// 实例
        /// </summary>
        public static LockStatusPortBll Instance
        {
            get { return SingletonProvider<LockStatusPortBll>.Instance; }
        }

        /// <summary>
        /// 获取所有锁状态端口（按门号排序）
        /// </summary>
        /// <returns></returns>
        public List<LockStatusPort> GetAll()
        {
            // OrderBy is stable, so ports that share a DoorNo keep the DAL's order.
            return LockStatusPortDal.Instance.GetAll().OrderBy(x => x.DoorNo).ToList();
        }

        public void Update(List<LockStatusPort> list)
        {
            LockStatusPortDal.Instance.Update(list);
        }
    }
}
