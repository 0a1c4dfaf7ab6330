
/*
 * Forwards Add, Update and Delete of history device records to the DeviceRecordHDal singleton
 * through one shared instance from SingletonProvider, returning the DAL's int result unchanged and
 * adding no checks of its own.
 */
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model.Access684;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 历史记录表，设备历史记录
    /// </summary>
    public class DeviceRecordHBll
    {

        public static DeviceRecordHBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<DeviceRecordHBll>.Instance; }
        }


        public int Add(QuameNex.Access684.Model.DeviceRecordHModel model)
        {
            return DeviceRecordHDal.Instance.Insert(model);
        }

        public int Update(QuameNex.Access684.Model.DeviceRecordHModel model)
        {
            return DeviceRecordHDal.Instance.Update(model);
        }

        public int Delete(int keyid)
        {
            return DeviceRecordHDal.Instance.Delete(keyid);
        }

    }
}
