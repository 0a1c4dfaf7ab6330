/*
 * Reads park channels and their gate open and close records, and replaces a park's channel list in
 * one transaction. Text values put into SQL strings go through Escape first, while
 * GetOperateRecordsCount binds a parameter instead. UpdateList loads the given channels into a
 * session temp table and MERGEs it into Park_Channel, so all of its commands run on one open
 * connection. GetOperateRecords and GetOperateRecordsCount filter on the same channel id, so a
 * page and its total match.
 */
using QuameNex.Model.Park;
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Data;
using System.Data;
using System.Transactions;
using System.Data.SqlClient;

namespace QuameNex.Dal
{
    /// <summary>
    /// 通道数据接口
    /// </summary>
    public class ChannelDal : BaseRepository<ChannelModel>
    {
        public static ChannelDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<ChannelDal>.Instance; }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal; for example,
        /// O'Neil becomes O''Neil. A null value stays null, and String.Format then writes it as an
        /// empty string.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取所有可用通道集合
        /// </summary>
        public List<ChannelModel> GetAllValid()
        {
            // Returns only channels whose park has State 1; channels of parks in any other state
            // are left out.
            string sql = "SELECT C.* FROM Park_Channel C INNER JOIN Park_ParkList P ON C.parkId=P.parkid WHERE P.[State]=1";
            return DataBaseCom._db.ExecuteReader<ChannelModel>(sql).ToList();
        }


        /// <summary>
        /// 获取通道集合数据DataTable
        /// </summary>
        /// <param name="parkId"></param>
        /// <returns></returns>
        public DataTable GetTable(string parkId)
        {
            // An iosign of '01' maps to one label and every other value maps to the other. A null
            // parkId ends up as parkId=''.
            string sql = String.Format(@"select channelid,channelname,channelno,(CASE iosign WHEN '01' THEN '入库' ELSE '出' END) iosign,Operator,OperateTime FROM Park_Channel WHERE parkId='{0}'", Escape(parkId));
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 更新通道列表信息
        /// </summary>
        /// <param name="parkId"></param>
        /// <param name="channels"></param>
        public void UpdateList(string parkId, List<ChannelModel> channels, string user)
        {
            // #TEMP is a session temp table, so it exists only on the connection opened below, and
            // every later command must use that same connection.
            string sqlSyncBegin = @"CREATE TABLE #TEMP(channelid NVARCHAR(50),parkId NVARCHAR(50),channelname NVARCHAR(50),channelno NVARCHAR(50),lcd NVARCHAR(50),iosign NVARCHAR(50));";
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            //合并同步临时表#TEMP到目标表Park_Channel
            string syncSql = string.Format(@"MERGE INTO Park_Channel P USING #TEMP T ON P.channelid=T.channelid
WHEN MATCHED THEN UPDATE SET parkId=T.ParkId,channelname = T.channelname, channelno = T.channelno, lcd = T.lcd, iosign = T.iosign,Operator='{0}',OperateTime='{1}'
WHEN NOT MATCHED THEN INSERT VALUES(T.channelid, T.parkId, T.channelname, T.channelno, T.lcd, T.iosign,'{2}','{3}')
WHEN NOT MATCHED BY SOURCE AND P.parkId='{4}' THEN DELETE;", Escape(user), now, Escape(user), now, Escape(parkId));

            var db = (SqlServerDatabase)DataBaseCom._db;
            // If any command throws, Complete is never reached, and disposing the scope rolls back
            // the temp-table inserts and the MERGE together.
            using (var tran = new TransactionScope())
            {
                using (SqlConnection con = db.GetConnection())
                {
                    con.Open();
                    db.ExecuteNonQuery(sqlSyncBegin, con);
                    foreach (var item in channels)
                    {
                        // Runs one INSERT per channel; null fields become empty strings after
                        // Escape and String.Format.
                        string insertTemp = string.Format("INSERT INTO #TEMP VALUES('{0}','{1}','{2}','{3}','{4}','{5}')", Escape(item.channelid), Escape(item.parkId), Escape(item.channelname), Escape(item.channelno), Escape(item.lcd), Escape(item.iosign));
                        db.ExecuteNonQuery(insertTemp, con);
                    }
                    db.ExecuteNonQuery(syncSql, con);
                    tran.Complete();
                }
            }
        }

        /// <summary>
        /// 获取通道开关闸记录DataTable
        /// </summary>
        /// <param name="channelId"></param>
        /// <returns></returns>
        public DataTable GetOperateRecords(string channelId, int pageIndex, int pageSize)
        {
            // An OperateType of 0 maps to one label and any other value maps to the other; records
            // are limited to the escaped channel id.
            string sql = string.Format(@"(SELECT R.ID,C.channelname,(CASE R.OperateType WHEN 0 THEN '关闸' ELSE '开闸' END) OperateType,R.Reason,R.Operator,R.OperateTime 
FROM Park_Channel C INNER JOIN Park_ChannelOperateRecord R ON C.channelid=R.ChannelId WHERE C.channelid='{0}') a", Escape(channelId));
            // Records are numbered by a.ID descending, so the newest come first; page 2 of size 20
            // keeps nr 21 to 40.
            string strSql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {3} {4}) nr from {0})
                    select  *  from CTE where nr between (({1} - 1) * {2} + 1) and ({1} * {2}) ", sql, pageIndex, pageSize, "a.ID", "Desc");
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 获取通道开关闸记录数量
        /// </summary>
        /// <param name="channelId"></param>
        /// <returns></returns>
        public int GetOperateRecordsCount(string channelId)
        {
            string sql = @"SELECT COUNT(1) FROM Park_Channel C INNER JOIN Park_ChannelOperateRecord R ON C.channelid=R.ChannelId WHERE C.channelid=@channelId";
            // A null channelId is sent as an empty string, which matches no channel unless one has
            // an empty id.
            return (int)DataBaseCom._db.ExecuteScalar(sql, new { channelId = channelId ?? string.Empty });
        }
    }
}
