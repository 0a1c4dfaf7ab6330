using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Common;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 更新文件管理
    /// </summary>
    public class DeviceUpgradeFileBll
    {
        /// <summary>
        /// 获取bll实例
        /// </summary>
        public static DeviceUpgradeFileBll Instance
        {
            // Callers share the instance from SingletonProvider, so this class holds no fields and
            // must not gain per-call state.
            get { return Provider.SingletonProvider<DeviceUpgradeFileBll>.Instance; }
        }

        /// <summary>
        /// 新增数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Add(DeviceUpgradeFileModel model)
        {
            // "fileid" names the key column for the insert and must match the table; the DAL's int
            // result is returned unchanged.
            return DeviceUpgradeFileDal.Instance.InsertIdentityBy(model, "fileid");
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Update(DeviceUpgradeFileModel model)
        {
            return DeviceUpgradeFileDal.Instance.Update(model);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="keyid"></param>
        /// <returns></returns>
        public int Delete(int keyid)
        {
            return DeviceUpgradeFileDal.Instance.Delete(keyid);
        }
    }
}
