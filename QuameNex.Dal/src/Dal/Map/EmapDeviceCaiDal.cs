/*
 * Reads EmapDeviceCai rows for one map, either all of them or only those with a given name,
 * binding the values as query parameters.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Model.Map;
using QuameNex.Model.Access684;
using QuameNex.Common;
using QuameNex.Model.Visitor;
namespace QuameNex.Dal.Map
{
    public class EmapDeviceCaiDal : BaseRepository<EmapDeviceCaiModel>
    {
        public static EmapDeviceCaiDal Instance
        {
            get
            {
                return SingletonProvider<EmapDeviceCaiDal>.Instance;
            }
        }

        public IEnumerable<EmapDeviceCaiModel> GetListBy(string mapID)
        {
            // mapID is compared with the m_iNo_map column.
            return GetList("select * from EmapDeviceCai where m_iNo_map=@mapID", new { mapID = mapID });
        }

        /// <summary>
        /// Same as GetListBy, but name must also match exactly.
        /// </summary>
        public IEnumerable<EmapDeviceCaiModel> GetListByTwo(string mapID ,string name)
        {
            return GetList("select * from EmapDeviceCai where m_iNo_map=@mapID and name=@name", new { mapID = mapID, name = name });
        }
     
    }
}
