/*
 * Maintains EmpRDoors rows, each linking an employee ID to a reader ID. Callers can insert one
 * link, list an employee's links, delete all of that employee's links, or delete a single
 * employee-reader pair. Filters are text fragments that start with " and ", passed to GetWhere or
 * DeleteWhere.
 */
using QuameNex.Model.Access683;
using QuameNex.Common.Provider;
using System.Linq;
using System.Collections.Generic;
namespace QuameNex.Bll.Access683
{
    public class EmpRDoorsBll
    {
        public static EmpRDoorsBll Instance
        {
            get
            {
                return SingletonProvider<EmpRDoorsBll>.Instance;
            }
        }

        /// <summary>
        /// Builds a row with only EmpID and ReaderID set and returns whatever InsertNoIdentity
        /// reports for it.
        /// </summary>
        public int AddEmpRDoors(int empID, int readerID)
        {
            EmpRDoorsModel model = new EmpRDoorsModel();
            model.EmpID = empID;
            model.ReaderID = readerID;
            return DataBaseCom._db.InsertNoIdentity(model);
        }
        public List<EmpRDoorsModel> GetByEmpID(int empID)
        {
            string where = " and EmpID=" + empID;
            var result = DataBaseCom._db.GetWhere<EmpRDoorsModel>(where);
            return result.ToList();
        }

        public void DeleteByEmpID(int empID)
        {
            string where = " and EmpID=" + empID;
            DataBaseCom._db.DeleteWhere<EmpRDoorsModel>(where);
        }
        public void DeleteByEmpIDAndReaderID(int empID, int readerID)
        {
            string where = " and EmpID=" + empID + " and ReaderID=" + readerID;
            DataBaseCom._db.DeleteWhere<EmpRDoorsModel>(where);
        }
    }
}
