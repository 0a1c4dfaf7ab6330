/*
 * Records advert links for LCD devices and lists the devices with their channel, park and advert
 * state. GetCount and GetTable take one shared where fragment for a page and its total.
 */
using QuameNex.Model.Park;
using System;
using System.Linq;
using QuameNex.Common.Data;
using System.Data;

namespace QuameNex.Dal
{
    /// <summary>
    /// LCD广告设备数据接口
    /// </summary>
    public class LCDAdvDal : BaseRepository<LCDAdModel>
    {
        public static LCDAdvDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<LCDAdvDal>.Instance; }
        }

        /// <summary>
        /// 显示广告连接
        /// </summary>
        /// <param name="LCDDevID"></param>
        public void Add(int LCDDevID)
        {
            // Inserts a row holding only the device id; no other Park_LCDAdv column is set here.
            string sql = String.Format("INSERT INTO Park_LCDAdv (LCDDevID) VALUES({0})", LCDDevID);
            DataBaseCom._db.ExecuteNonQuery(sql);
        }
        /// <summary>
        /// 获取记录集合数量
        /// </summary>
        public int GetCount(string where)
        {
            // Counts Park_LCDDev alone under alias D, so a shared where fragment that names C, P
            // or A works in GetTable but fails here.
            string sql = String.Format(@"SELECT COUNT(1) FROM Park_LCDDev D WHERE 1=1 {0}", where);
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 获取记录集合数据DataTable
        /// </summary>
        public DataTable GetTable(string where, int pageIndex, int pageSize)
        {
            // Left joins keep devices that have no channel, park or advert row. A missing advert
            // row gives a NULL HasAdv, which falls to the ELSE label.
            string sql = string.Format(@"(SELECT D.ID,D.Name,P.park_name,C.channelname,D.Location,A.UpdateTime,
(CASE A.HasAdv WHEN 1 THEN '有广告' ELSE '无广告' END) HasAdv
FROM Park_LCDDev D LEFT JOIN Park_Channel C ON C.channelid=D.ChannelId
LEFT JOIN Park_ParkList P ON C.ParkId=P.parkid
LEFT JOIN Park_LCDAdv A ON A.LCDDevID=D.ID WHERE 1=1 {0})a", where);
            // Rows are numbered by a.ID descending; pageIndex 1 with pageSize 10 keeps nr 1 to 10.
            string strSql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", sql, pageIndex, pageSize, "a.ID", "Desc");
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }
    }
}
