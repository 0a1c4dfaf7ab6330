/*
 * Passes inner-device names for a device to InnerDevDal and back, and finds one inner device by
 * device id and inner index.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common;
using QuameNex.Dal.Access684;
using QuameNex.Model.Access684;

namespace QuameNex.Bll.Access684
{
    public class InnerDevBll
    {
        public static InnerDevBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<InnerDevBll>.Instance; }
        }


        /// <summary>
        /// 根据设备号获取设备名称
        /// </summary>
        /// <param name="devId"></param>
        /// <returns></returns>
        public List<string> GetNames(int devId)
        {
            return InnerDevDal.Instance.GetNames(devId);
        }


        public void Update(List<string> names, int devId)
        {
            InnerDevDal.Instance.Update(names, devId);
        }

        public InnerDev GetByIndex(int devId, int InnerIndex)
        {
            // Both values are ints, so only numbers enter the filter. The text starts with " AND"
            // because it is appended to the data layer's own condition.
            var where = string.Format(" AND DeviceID={0} AND InnerIndex={1}", devId, InnerIndex);
            var lst = InnerDevDal.Instance.GetWhere(where);
            // Returns null when no inner device matches.
            var dev = (from d in lst select d).FirstOrDefault();
            return dev;
        }


    }
}
