/*
 * Fetches departments changed since startDate from ADDal and syncs them, then does the same for
 * employees. Departments are fetched and synced before any employee is read.
 */
using System;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model.AD;

namespace QuameNex.Bll
{
    public class ADBll
    {
        public static ADBll Instance
        {
            get { return SingletonProvider<ADBll>.Instance; }
        }

        public void Sync(DateTime startDate)
        {
            var deps = ADDal.Instance.GetADChangedDepartments(startDate);
            ADDal.Instance.SyncDepartments(deps);
            var emps = ADDal.Instance.GetADChangedEmployees(startDate);
            ADDal.Instance.SyncEmployees(emps);
        }
    }
}
