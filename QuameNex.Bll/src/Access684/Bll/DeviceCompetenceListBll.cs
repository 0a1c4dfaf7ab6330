/*
 * Business-layer entry point for device competence list records, obtained through
 * SingletonProvider. Each method hands the model or key straight to the matching
 * DeviceCompetenceListDal call. The integer it returns comes back unchanged, with no checks added
 * here.
 */
using System.Data.SqlClient;

using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;

namespace QuameNex.Access684.Bll
{
    public class DeviceCompetenceListBll
    {
        public static DeviceCompetenceListBll Instance
        {
            get
            {
                return SingletonProvider<DeviceCompetenceListBll>.Instance;
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        public int Add(DeviceCompetenceListModel model)
        {
            return DeviceCompetenceListDal.Instance.Insert(model);
        }

        /// <summary>
        /// 修改
        /// </summary>
        public int Update(DeviceCompetenceListModel model)
        {
            return DeviceCompetenceListDal.Instance.Update(model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public int Delete(int keyid)
        {
            return DeviceCompetenceListDal.Instance.Delete(keyid);
        }

    }

}
