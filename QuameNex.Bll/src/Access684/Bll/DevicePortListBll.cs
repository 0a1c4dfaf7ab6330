
/*
 * Business-layer access to the area device port list, reached through one shared instance from
 * SingletonProvider that hands each call to the DevicePortListDal singleton. Add, Update and
 * Delete return the DAL's int result unchanged. UpdateDevicePortList instead turns the count from
 * UpdateValidState into a JsonMessage string. The class keeps no state of its own.
 */
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Model.Access684;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 区域设备端口列表
    /// </summary>
    public class DevicePortListBll
    {

        public static DevicePortListBll Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<DevicePortListBll>.Instance; }
        }

        public int Add(QuameNex.Access684.Model.DevicePortListModel model)
        {
            return DevicePortListDal.Instance.Insert(model);
        }

        public int Update(QuameNex.Access684.Model.DevicePortListModel model)
        {
            return DevicePortListDal.Instance.Update(model);
        }

        public int Delete(int keyid)
        {
            return DevicePortListDal.Instance.Delete(keyid);
        }


        /// <summary>
        /// 更新设备有效状态
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateDevicePortList(QuameNex.Access684.Model.DevicePortListModel model)
        {
            int result = 0;

            string msg = "UpdateFailed";

            // Only DevicePortID and InValidState are read from the model; its other fields play no
            // part in this update.
            result = DevicePortListDal.Instance.UpdateValidState(model.DevicePortID, model.InValidState);

            if (result > 0)
            {
                msg = "UpdateSuccess";
            }

            // Success and Message both depend on result > 0, so a DAL return of 0 gives Success
            // false, Data "0" and Message "UpdateFailed", while 1 gives true, "1" and
            // "UpdateSuccess".
            return new JsonMessage { Success = result > 0, Data = result.ToString(), Message = msg }.ToString();
        }

    }
}
