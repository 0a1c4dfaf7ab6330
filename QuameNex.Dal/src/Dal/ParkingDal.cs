/*
 * Reads, lists, edits, enables or disables, and deletes parks in Park_ParkList. Get and Edit bind
 * parameters, while Enable and Delete build SQL text and double the single quotes in the park ids
 * themselves. The State values written by Enable, 1 or 2, are the ones GetTable maps to display
 * labels and GetAllValid filters on.
 */
using QuameNex.Model.Park;
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Data;
using System.Data;
using QuameNex.Common;

namespace QuameNex.Dal
{
    /// <summary>
    /// 停车场数据接口
    /// </summary>
    public class ParkingDal : BaseRepository<ParkingModel>
    {
        public static ParkingDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<ParkingDal>.Instance; }
        }

        /// <summary>
        /// 获取实体对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkingModel Get(string id)
        {
            string sql = "select * FROM Park_ParkList WHERE parkid=@id";
            // A null id is sent as an empty string, and the null check guards a null reader result
            // before FirstOrDefault runs.
            var ret = DataBaseCom._db.ExecuteReader<ParkingModel>(sql, new { id = id ?? string.Empty });
            if (ret == null) return null;
            return ret.FirstOrDefault();
        }


        /// <summary>
        /// 获取所有可用停车场集合
        /// </summary>
        /// <returns></returns>
        public List<ParkingModel> GetAllValid()
        {
            // Returns only State 1 parks, and fills only id, name, ukey and IP; other model fields
            // keep their defaults.
            string sql = "SELECT parkid,park_name,ukey,IP FROM Park_ParkList WHERE [State]=1";
            return DataBaseCom._db.ExecuteReader<ParkingModel>(sql).ToList();
        }

        /// <summary>
        /// 获取停车场集合数据DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable GetTable(string where)
        {
            // park_type values 0, 1 and 2 get their own labels and any other value gets the last
            // one. State values 0 and 1 get labels, and any other value, such as Enable's 2, gets
            // the third.
            string sql = String.Format(@"select parkid,park_name,ukey,total_lots,empty_lots,(CASE park_type WHEN 0 THEN '地面' WHEN 1 THEN  '地下' WHEN 2 THEN '地上/地下' ELSE '路边' END) park_type,
park_address,park_manager,mobile,(CASE [State] WHEN 0 THEN '待启用' WHEN 1 THEN '启用' ELSE '停用' END) [State],IP,Creator,CreateTime FROM Park_ParkList WHERE 1=1 {0}", where);
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 编辑一条记录
        /// </summary>
        /// <param name="parkId"></param>
        /// <param name="ip"></param>
        /// <param name="ukey"></param>
        /// <param name="pic"></param>
        public void Edit(string parkId, string ip, string ukey, byte[] pic)
        {
            string sql = @"UPDATE Park_ParkList SET IP=@IP,ukey=@ukey,Picture=@pic WHERE parkid=@id";
            // Picture is overwritten with pic in the same statement as IP and ukey.
            DataBaseCom._db.ExecuteNonQuery(sql, new { IP = ip, ukey=ukey, id = parkId, pic= pic });
        }

        /// <summary>
        /// 启用|停用一条数据
        /// </summary>
        /// <param name="parkId"></param>
        /// <param name="enable"></param>
        public void Enable(string parkId, bool enable)
        {
            string field = string.Empty;
            if (enable)
            {
                field = "[State]=1";
            }
            else
            {
                field = "[State]=2";
            }
            // The SET fragment and an AND-prefixed condition go to UpdateFields; a null parkId
            // matches parkid=''.
            this.UpdateFields("Park_ParkList", field, string.Format(" AND parkid='{0}'", (parkId ?? string.Empty).Replace("'", "''")));
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        /// <param name="ids"></param>
        public void Delete(string ids)
        {
            // ids holds several park ids joined by ',' with quotes. For example, A','B splits into
            // A and B; each part has its quotes doubled, and the parts are rejoined into IN
            // ('A','B'). A null ids gives IN ('').
            string[] parts = (ids ?? string.Empty).Split(new[] { "','" }, StringSplitOptions.None);
            string idList = string.Join("','", parts.Select(p => p.Replace("'", "''")).ToArray());
            string sql = String.Format("DELETE Park_ParkList WHERE parkid IN ('{0}')", idList);
            DataBaseCom._db.ExecuteNonQuery(sql, null);
        }
    }
}
