/*
 * Provides the business layer for park records and is reached through the singleton Instance.
 * Storage calls pass straight to ParkingDal. GetTable prepares display tables with Chinese
 * captions, and the two name methods turn stored codes into captions. GetCarType classifies a car
 * in a park by probing the employee, visitor and blacklist tables in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Model.Park;
using QuameNex.Common;
using QuameNex.Common.Provider;
using System.Data;
using QuameNex.Dal;

namespace QuameNex.Bll.Park
{
    public class ParkingBll
    {
        public static ParkingBll Instance { get { return SingletonProvider<ParkingBll>.Instance; } }

        public void AddPark(ParkingModel park)
        {
            ParkingDal.Instance.InsertNoIdentity(park);
        }

        public ParkingModel Get(string id)
        {
            return ParkingDal.Instance.Get(id);
        }

        public List<ParkingModel> GetAllValid()
        {
            return ParkingDal.Instance.GetAllValid();
        }

        public DataTable GetTable(string where, bool isForSelect = true)
        {
            // Both modes rename parkid and park_name. isForSelect keeps only the first three
            // columns, while false renames the full set of detail columns, each of which must
            // exist in the DAL table.
            DataTable table = ParkingDal.Instance.GetTable(where);
            table.Columns["parkid"].ColumnName = "车场编号";
            table.Columns["park_name"].ColumnName = "车场名称";
            if (isForSelect)
            {
                //剔除不需要展示的列
                for (int i = table.Columns.Count - 1; i >= 3; i--)
                {
                    // Removing from the last column down keeps the lower indexes valid as columns
                    // shift, and stopping at index 3 keeps indexes 0 to 2.
                    table.Columns.RemoveAt(i);
                }
            }
            else
            {
                table.Columns["total_lots"].ColumnName = "总车位数";
                table.Columns["empty_lots"].ColumnName = "空车位数";
                table.Columns["park_type"].ColumnName = "车场类型";
                table.Columns["park_address"].ColumnName = "车场地址";
                table.Columns["park_manager"].ColumnName = "车场管理员";
                table.Columns["mobile"].ColumnName = "管理员电话";
                table.Columns["State"].ColumnName = "车场状态";
                table.Columns["IP"].ColumnName = "IP地址";
                table.Columns["Creator"].ColumnName = "添加人";
                table.Columns["CreateTime"].ColumnName = "添加时间";
            }
            return table;
        }

        public string GetTypeName(string park_type)
        {
            // Codes other than "0", "1", "2" and "9", including null, fall through to the unknown
            // caption.
            if (park_type == "0")
            {
                return "地面";
            }
            if (park_type == "1")
            {
                return "地下";
            }
            if (park_type == "2")
            {
                return "地上/地下";
            }
            if (park_type == "9")
            {
                return "路边";
            }
            return "不明";
        }

        public string GetStateName(string state)
        {
            // Same pattern for the state code: "0", "1" and "2" have captions, and anything else
            // falls back to the unknown caption.
            if (state == "0")
            {
                return "待启用";
            }
            if (state == "1")
            {
                return "启用";
            }
            if (state == "2")
            {
                return "停用";
            }
            return "不明";
        }

        public void Edit(string parkId, string ip, string ukey, byte[] pic)
        {
            ParkingDal.Instance.Edit(parkId, ip, ukey, pic);
        }

        public void Enable(string parkId, bool enable)
        {
            ParkingDal.Instance.Enable(parkId, enable);
        }

        public void Delete(string ids)
        {
            ParkingDal.Instance.Delete(ids);
        }

        public void Update(ParkingModel park)
        {
            ParkingDal.Instance.Update(park,"parkid",park.parkid);
        }

        /// <summary>
        /// 获取这辆车在这个车场的身份，1员工，2访客，3黑名单，0普通
        /// </summary>
        /// <param name="parkId"></param>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public int GetCarType(string parkId, string carNo)
        {
            // The checks run in this order and return on the first hit, so a car listed both as an
            // employee car and on the blacklist is reported as 1.
            if (EmpCarDal.Instance.GetWhere(string.Format(" AND ParkId='{0}' AND CarNo='{1}'", SqlEscape(parkId), SqlEscape(carNo))).Count() > 0)
            {
                return 1;
            }
            if (VisitorCarDal.Instance.GetWhere(string.Format(" AND ParkId='{0}' AND CarNo='{1}'", SqlEscape(parkId), SqlEscape(carNo))).Count() > 0)
            {
                return 2;
            }
            if (BlackListCarDal.Instance.GetWhere(string.Format(" AND ParkId='{0}' AND CarNo='{1}'", SqlEscape(parkId), SqlEscape(carNo))).Count() > 0)
            {
                return 3;
            }
            return 0;
        }

        private static string SqlEscape(object value)
        {
            // Doubles single quotes so parkId and carNo can sit inside quoted SQL literals; null
            // becomes an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
