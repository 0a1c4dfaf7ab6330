/*
 * Repository for CompetenceListAuthority rows, which hold door rights per ObjectID as a device ID
 * plus ValidDoorNo. GetDevices reduces the rows for a comma-separated ID list, fetched through
 * GetAllList, to distinct device IDs. GetList1 finds one object's rows for a door given by name,
 * matching device and door number against DoorList.
 */
using QuameNex.Access684.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace QuameNex.Access684.Model
{
    public class CompetenceListAuthorityDal : BaseRepository<CompetenceListAuthorityModel>
    {
        #region 实例

        public static CompetenceListAuthorityDal Instance
        {
            get { return SingletonProvider<CompetenceListAuthorityDal>.Instance; }
        }
        #endregion

        /// <summary>
        /// Returns an empty list, not null, when nothing matches.
        /// </summary>
        public List<int> GetDevices(string objectIds)
        {
            List<int> lst = new List<int>();
            IEnumerable<CompetenceListAuthorityModel> data = GetAllList(objectIds);
            if (data != null && data.Count() > 0)
            {
                var ids = data.Select(t => t.DeviceID).Distinct();
                lst.AddRange(ids);
            }
            return lst;
        }

        public IEnumerable<CompetenceListAuthorityModel> GetAllList(string objectIds)
        {
            // Each comma-separated item is parsed and rewritten, so "3, 7" becomes "3,7". An empty
            // or non-numeric item throws FormatException.
            return GetAll(" and ObjectID in (" + string.Join(",", objectIds.Split(',').Select(s => int.Parse(s).ToString())) + ")");
        }

        public IEnumerable<CompetenceListAuthorityModel> GetList1(string objectid, string doorName)
        {
            string strsql = "select a.* from CompetenceListAuthority a " +
                "inner join doorlist b on a.ValidDoorNo = b.DoorNo and a.DeviceID = b.DeviceID " +
                "where ObjectID =@ObjectID and DoorName = @DoorName";
            return this.GetList(strsql, new { ObjectID =objectid, DoorName =doorName });
        }
    }
}
