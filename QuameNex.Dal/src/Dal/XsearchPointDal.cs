/*
 * Lists patrol points together with the names of the controller and door each point is bound to.
 */
using System;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
using System.Data;
namespace QuameNex.Dal
{
    public class XsearchPointDal : BaseRepository<XsearchPointModel>
    {
        public static XsearchPointDal Instance
        {
            get
            {
                return SingletonProvider<XsearchPointDal>.Instance;
            }
        }

        public DataTable GetXsearchPointList()
        {
            try
            {
                // Left joins keep points whose controller or door is missing, with NULL names; the
                // door must match both the controller ID and the reader number.
                string sql = "select a.ID,a.PointName,a.ContrlID,a.ReaderID,b.DeviceName,c.DoorName,a.Adr from XsearchPoint a left join DeviceList b on a.ContrlID = b.DeviceID left join DoorList c on a.ContrlID = c.DeviceID and a.ReaderID = c.DoorNo ORDER BY ID ASC";
                return DataBaseCom._db.ExecuteDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
