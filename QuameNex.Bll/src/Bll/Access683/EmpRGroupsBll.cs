/*
 * Maintains EmpRGroups rows, each pairing an employee ID with a group name (GName). Callers can
 * insert a pair, list an employee's pairs, delete all pairs for an employee, or delete one pair.
 * Filter fragments start with " and " for GetWhere and DeleteWhere.
 */
using QuameNex.Model.Access683;
using QuameNex.Common.Provider;
using System.Linq;
using System.Collections.Generic;
namespace QuameNex.Bll.Access683
{
    public class EmpRGroupsBll
    {
        public static EmpRGroupsBll Instance
        {
            get
            {
                return SingletonProvider<EmpRGroupsBll>.Instance;
            }
        }

        public int AddEmpRGroups(int empID, string gName)
        {
            EmpRGroupsModel model = new EmpRGroupsModel();
            model.EmpID = empID;
            model.GName = gName;
            return DataBaseCom._db.InsertNoIdentity(model);
        }
        public List<EmpRGroupsModel> GetByEmpID(int empID)
        {
            string where = " and EmpID=" + empID;
            var result = DataBaseCom._db.GetWhere<EmpRGroupsModel>(where);
            return result.ToList();
        }

        public void DeleteByEmpID(int empID)
        {
            string where = " and EmpID=" + empID;
            DataBaseCom._db.DeleteWhere<EmpRGroupsModel>(where);
        }
        public void DeleteByEmpIDAndGName(int empID, string gName)
        {
            // The group name is embedded as a quoted SQL literal: null becomes an empty name and
            // each single quote is doubled, so O'Neil becomes 'O''Neil'.
            string where = " and EmpID=" + empID + " and GName='" + (gName ?? string.Empty).Replace("'", "''") + "'";
            DataBaseCom._db.DeleteWhere<EmpRGroupsModel>(where);
        }
    }
}
