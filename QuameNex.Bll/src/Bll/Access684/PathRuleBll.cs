/*
 * Static pass-throughs to PathRuleDal for path rules and path-violation records. UpdateEmpPath
 * differs: it first resolves a card to an employee, then updates that employee's path index.
 */
using System.Collections.Generic;
using System.Data;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Common.Data;
using log4net;

namespace QuameNex.Bll.Access684
{
    public class PathRuleBll
    {
        public static int CountPathAgainstRules()
        {
            return PathRuleDal.CountPathAgainstRules();
        }

        public static DataTable GetPathAgainstRules(int pageIndex, int pageSize, string orderField, string orderType)
        {
            return PathRuleDal.GetPathAgainstRules(pageIndex, pageSize, orderField, orderType);
        }

        /// <summary>
        /// Makes one DAL call per ID in list order. An empty list does nothing, and if a call
        /// throws, the IDs before it have already been deleted.
        /// </summary>
        public static void DeletePathAgainstRule(List<int> empIDs)
        {
            foreach (int empID in empIDs)
            {
                PathRuleDal.DeletePathAgainstRule(empID);
            }
        }

        /// <summary>
        /// Uses the same per-ID loop as DeletePathAgainstRule, resetting instead of deleting.
        /// </summary>
        public static void ResetPathAgainstRule(List<int> empIDs)
        {
            foreach (int empID in empIDs)
            {
                PathRuleDal.ResetPathAgainstRule(empID);
            }
        }

        public static int UpdateEmpPath(string cardID, int index)
        {
            // The EmployeeDal lookup is tried first, and TEmployeeDal only when it finds no row.
            // The first matching row's EmpID is used.
            var tableEmployee = QuameNex.Dal.EmployeeDal.Instance.GetEmpByCardID(cardID);
            if (tableEmployee.Rows.Count == 0)
            {
                tableEmployee = QuameNex.Dal.TEmployeeDal.Instance.GetEmpByCardID(cardID);
            }
            if (tableEmployee.Rows.Count > 0)
            {
                return PathRuleDal.UpdateEmpPath(tableEmployee.Rows[0]["EmpID"].ToString(), index);
            }
            // Returns 0 when the card belongs to no employee in either lookup.
            return 0;
        }

        public static bool SetPathRule(List<string> doorIDs)
        {
            return PathRuleDal.SetPathRule(doorIDs);
        }

        public static DataTable GetPathRule()
        {
            return PathRuleDal.GetPathRule();
        }

        public static DataTable GetUnselectedDoor()
        {
            return PathRuleDal.GetUnselectedDoor();
        }

    }
}
