/*
 * Business layer for the advert content stored per LCD screen. It reads rows and relabels paged
 * tables through LCDAdvDal. Edit writes one model's texts and files to every screen in a
 * comma-separated id list with a single parameterised UPDATE. The ids are re-parsed to integers
 * before they are put into the IN clause.
 */
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model.Park;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Linq;

namespace QuameNex.Bll.Park
{
    public class LCDAdvBll
    {
        public static LCDAdvBll Instance { get { return SingletonProvider<LCDAdvBll>.Instance; } }

        public List<LCDAdModel> GetWhere(string where)
        {
            return LCDAdvDal.Instance.GetWhere(where).ToList();
        }

        public void Edit(LCDAdModel mod, string ids)
        {
            //修改屏幕对应的广告记录
            string sql = string.Format(@"UPDATE Park_LCDAdv SET Text1=@Text1,Text2=@Text2,Text3=@Text3,Text4=@Text4,File1=@File1,File2=@File2,File3=@File3,
UpdateTime=@UpdateTime,HasAdv=@HasAdv WHERE LCDDevID IN({0})", ToIdList(ids));

            // The @ parameters are filled from the model's properties of the same names, so the
            // same content goes to every listed screen.
            DataBaseCom._db.ExecuteNonQuery(sql, mod);
        }

        private static string ToIdList(string ids)
        {
            // Blank entries are dropped and each entry is parsed as an integer, so " 3, 5,,7"
            // becomes "3,5,7". A non-numeric entry throws FormatException before any SQL runs, and
            // an ids string with no numbers yields an empty IN list.
            return string.Join(",", ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)));
        }

        public int GetCount(string where)
        {
            return LCDAdvDal.Instance.GetCount(where);
        }

        public DataTable GetTable(string where, int pageIndex, int pageSize)
        {
            // Removes "nr" and renames the columns for display; this throws if the DAL result
            // lacks any of them.
            DataTable dt = LCDAdvDal.Instance.GetTable(where, pageIndex, pageSize);
            dt.Columns.Remove("nr");
            dt.Columns["Name"].ColumnName = "设备名称";
            dt.Columns["park_name"].ColumnName = "停车场名称";
            dt.Columns["channelname"].ColumnName = "通道名称";
            dt.Columns["Location"].ColumnName = "设备位置";
            dt.Columns["UpdateTime"].ColumnName = "更新时间";
            dt.Columns["HasAdv"].ColumnName = "广告状态";

            return dt;
        }
    }
}
