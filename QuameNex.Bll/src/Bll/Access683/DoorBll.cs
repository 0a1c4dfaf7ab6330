/*
 * Looks up Door rows through the shared DataBaseCom._db accessor: all doors, doors for one device,
 * doors for one employee, and DReaderList rows that have no matching CommonRights row. Each method
 * copies the query result into a new list.
 */
using System.Collections.Generic;
using QuameNex.Model.Access683;
using QuameNex.Common.Provider;
using System.Linq;
namespace QuameNex.Bll.Access683
{
    public class DoorBll
    {
        public DoorBll()
        { }

        public static DoorBll Instance
        {
            get
            {
                return SingletonProvider<DoorBll>.Instance;
            }
        }

        public List<Door> GetByDeviceID(int devID)
        {
            // The device ID is passed as the DriveID property of an anonymous filter object, so it
            // matches the DriveID column.
            var result = DataBaseCom._db.GetWhere<Door>(new { DriveID = devID });
            return result.ToList();
        }

        public List<Door> GetAll()
        {
            var result = DataBaseCom._db.GetAll<Door>();
            return result.ToList();
        }

        public List<Door> GetDoorNotInCommonRights()
        {
            // The left join keeps every DReaderList row, and cr.GName is null exactly when no
            // CommonRights row shares that ReaderID.
            string sql = "select drl.*from DReaderList drl left join CommonRights cr on drl.ReaderID = cr.ReaderID where cr.GName is null";
            var result = DataBaseCom._db.ExecuteReader<Door>(sql, null);
            return result.ToList();
        }

        public List<Door> GetByEmpID(int empID)
        {
            string where = " and EmpID=" + empID;
            var result = DataBaseCom._db.GetWhere<Door>(where);
            return result.ToList();
        }
    }
}
