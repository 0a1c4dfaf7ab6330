/*
 * Manages door interlocks for a device: besides plain add, update and delete, AddDoorMutualLock
 * marks every pair of listed doors as locked against each other and DeleteDoorMutualLock clears
 * the flags for doors 1 to 8. Each call to UpdateDoorMutualLockBy sets one "DoorN" column on one
 * door's row, and both methods reply with a JsonMessage string.
 */
using System;
using System.Linq;
using System.Data;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 门互锁.
    /// </summary>
    public class DoorMutualLockBll
    {
        /// <summary>
        /// 获取访问器实例
        /// </summary>
        public static DoorMutualLockBll Instance
        {
            get { return Provider.SingletonProvider<DoorMutualLockBll>.Instance; }
        }

        /// <summary>
        /// 新建门信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns>新增数据返回值.成功返回大于 1 的信息，失败返回信息小于等于 0.</returns>
        public int Add(DoorMutualLockModel model)
        {            
            return DoorMutualLockDal.Instance.Insert(model);
        }

        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Update(DoorMutualLockModel model)
        {
            return DoorMutualLockDal.Instance.Update(model);
        }

        /// <summary>
        /// 删除门数据
        /// </summary>
        /// <param name="keyid"></param>
        /// <returns></returns>
        public int Delete(int keyid)
        {
            return DoorMutualLockDal.Instance.Delete(keyid);
        }

        /// <summary>
        /// 互锁
        /// </summary>
        /// <param name="model"></param>
        /// <param name="doornos"></param>
        /// <returns></returns>
        public string AddDoorMutualLock(DoorMutualLockModel model, string doornos)
        {
            int result = 0;
            string resultCode = "门互锁设置失败。";


            // For "1,2,3" the loops make six calls: door 1 gets Door2 and Door3 set to 1, door 2
            // gets Door1 and Door3, and so on; a single door or only repeated numbers make no
            // call, so result stays 0 and failure is reported.
            int[] arrDoorNos = doornos.Split(',').Select(n => n.GetInt()).ToArray();

            for (int i = 0; i < arrDoorNos.Length; i++)
            {
                // The caller's model is changed in place and ends holding the last door number.
                model.DoorNo = arrDoorNos[i];
                for (int j = 0; j < arrDoorNos.Length; j++)
                {
                    if (model.DoorNo != arrDoorNos[j])
                    {
                        // result keeps only the latest call's return, so success reflects the last
                        // pair written.
                        result = DoorMutualLockDal.Instance.UpdateDoorMutualLockBy("Door" + arrDoorNos[j].ToString(), model.DeviceID, model.DoorNo, 1);
                    }  
                }
            };
            if (result > 0)
            {
                resultCode = "门互锁设置成功。";
            }
            return new JsonMessage { Data = result.ToString(), Message = resultCode, Success = result > 0 }.ToString();
        }


        /// <summary>
        /// 解除互锁
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public string DeleteDoorMutualLock(int DeviceID)
        {
            int result = 0;
            string resultCode = "DeleteFailed";
            // Covers doors 1 to 8 and columns Door1 to Door8, 64 calls including each door's own
            // column; here the counts are summed, so one cleared row is enough for success.
            for (int i = 1; i < 9; i++)
            {
                for (int j = 1; j < 9; j++)
                {
                    result += DoorMutualLockDal.Instance.UpdateDoorMutualLockBy("Door" + j.ToString(), DeviceID, i, 0);
                }
            }

            if (result > 0) { resultCode = "DeleteSuccess"; }
            return new JsonMessage { Data = result.ToString(), Message = resultCode, Success = result > 0 }.ToString();
        }

    }
}
