/*
 * Business layer for LCD screen devices. Adding or deleting a device also creates or removes its
 * matching advert row in the advert table, keyed by LCDDevID. This keeps each screen paired with
 * exactly one advert record. Edits touch only the descriptive fields, and paged tables are
 * relabelled for display.
 */
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model.Park;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuameNex.Bll.Park
{
    public class LCDBll
    {
        public static LCDBll Instance { get { return SingletonProvider<LCDBll>.Instance; } }

        public List<LCDModel> GetWhere(string where)
        {
            return LCDDal.Instance.GetWhere(where).ToList();
        }

        /// <summary>
        /// The device must be inserted first, because its new identity ID becomes the LCDDevID of
        /// the advert row.
        /// </summary>
        public void Add(LCDModel mod)
        {
            //先添加lcd设备
            int lcdID = LCDDal.Instance.InsertIdentityBy(mod, "ID");

            //添加lcd广告内容
            if (lcdID > 0)
            {
                // The advert row is only created when the insert returned a positive ID.
                LCDAdvDal.Instance.Add(lcdID);
            }
        }

        /// <summary>
        /// The device row and its advert rows are removed by two separate statements. The id is an
        /// int, so formatting it into the filter cannot carry quotes.
        /// </summary>
        public void Delete(int id)
        {
            //删除lcd设备
            LCDDal.Instance.DeleteWhere(string.Format(" AND ID={0}", id));

            //删除lcd广告内容
            LCDAdvDal.Instance.DeleteWhere(string.Format(" AND LCDDevID={0}", id));
        }

        /// <summary>
        /// 修改名称，通道，位置，城市，天气地址
        /// </summary>
        /// <param name="mod"></param>
        public void Edit(LCDModel mod)
        {
            // Only the name, channel, location, city and weather URL are written. IP, port, MAC
            // and the other columns keep their stored values.
            string sql = "UPDATE Park_LCDDev SET Name=@name,ChannelId=@channelId,Location=@location,City=@city,WeatherUrl=@weatherUrl WHERE ID=@id";
            // The anonymous object's property names supply the @ parameters of the statement
            // above.
            var data = new
            {
                name = mod.Name,
                channelId = mod.ChannelId,
                id=mod.ID,
                location=mod.Location,
                city=mod.City,
                weatherUrl=mod.WeatherUrl
            };
            DataBaseCom._db.ExecuteNonQuery(sql, data);
        }

        public int GetCount(string where)
        {
            return LCDDal.Instance.GetCount(where);
        }

        public DataTable GetTable(string where, int pageIndex, int pageSize)
        {
            // Removes "nr" and renames every listed column; a column the DAL did not return makes
            // this throw.
            DataTable dt = LCDDal.Instance.GetTable(where, pageIndex, pageSize);
            dt.Columns.Remove("nr");
            dt.Columns["Name"].ColumnName = "设备名称";
            dt.Columns["IP"].ColumnName = "设备IP";
            dt.Columns["Port"].ColumnName = "端口号";
            dt.Columns["NetMask"].ColumnName = "子网掩码";
            dt.Columns["MAC"].ColumnName = "MAC地址";
            dt.Columns["DevVer"].ColumnName = "设备型号";
            dt.Columns["park_name"].ColumnName = "停车场名称";
            dt.Columns["channelname"].ColumnName = "通道名称";
            dt.Columns["Location"].ColumnName = "设备位置";
            dt.Columns["CreateTime"].ColumnName = "添加时间";
            
            return dt;
        }
    }
}
