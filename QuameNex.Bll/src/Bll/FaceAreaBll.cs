using System.Collections.Generic;
using QuameNex.Model;
using QuameNex.Dal;
using QuameNex.Common;

namespace QuameNex.Bll
{
    /// <summary>
    /// 人脸区域
    /// </summary>
    public class FaceAreaBll
    {
        /// <summary>
        /// 获取所有区域
        /// </summary>
        public static IEnumerable<FaceAreaModel> GetAll()
        {
            // Rows come straight from the data layer, with no filtering or ordering here.
            return FaceAreasDal.Instance.GetAll();
        }

        /// <summary>
        /// 修改区域
        /// </summary>
        /// <param name="mod">区域数据</param>
        public static int Edit(FaceAreaModel mod)
        {
            // Each method here returns the data layer's int result unchanged.
            return FaceAreasDal.Instance.Edit(mod);
        }

        /// <summary>
        /// 删除区域
        /// </summary>
        /// <param name="id">区域ID</param>
        public static int Delete(int id)
        {
            return FaceAreasDal.Instance.Delete(id);
        }

        /// <summary>
        /// 添加区域
        /// </summary>
        /// <param name="mod">区域数据</param>
        public static int Add(FaceAreaModel mod)
        {
            return FaceAreasDal.Instance.Add(mod);
        }
    }
}
