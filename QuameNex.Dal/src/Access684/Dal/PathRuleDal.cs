/*
 * Static data access for the door path rule and for employees flagged as breaking it. ActionPath
 * holds the ordered doors of the path. SetPathRule replaces that whole table inside one
 * TransactionScope, GetPathRule reads it back in PathID order, and GetUnselectedDoor lists every
 * door left out. EmpActPath holds per-employee state. The flagged rows (IsInValid=1) are paged by
 * GetPathAgainstRules and counted by CountPathAgainstRules, while the remaining methods edit,
 * reset or delete one employee's row.
 */
using QuameNex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace QuameNex.Access684.Dal
{
    public class PathRuleDal
    {
        /// <summary>
        /// Takes employee number and name from Employee when IsTemp is 0 and from T_Employee
        /// otherwise. Rows are numbered by orderField and orderType. Page p of size s keeps numbers
        /// (p-1)*s+1 through p*s, so pageIndex starts at 1; page 3 of size 20 returns rows 41 to
        /// 60.
        /// </summary>
        public static DataTable GetPathAgainstRules(int pageIndex, int pageSize, string orderField, string orderType)
        {
            var tbl = @"(SELECT P.EmpID,(CASE P.IsTemp WHEN 0 THEN E.EmpNo ELSE T.EmpNo END) EmpNo,
(CASE P.IsTemp WHEN 0 THEN E.EmpName ELSE T.EmpName END) EmpName,
P.IsTemp FROM EmpActPath P
LEFT JOIN Employee E ON E.EmpID=P.EmpID
LEFT JOIN T_Employee T ON T.EmpID=P.EmpID
WHERE P.IsInValid=1) a";

            var sql = string.Format(@"with CTE as(select *, ROW_NUMBER() over(order by {4} {5}) nr
                            from {0} where 1=1 {1}
                    )
                    select  * 
                    from    CTE
                    where   nr  between (({2} - 1) * {3} + 1)
                            and ({2} * {3}) ",
                    tbl, string.Empty, pageIndex, pageSize, orderField, orderType);

            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 获取反潜返回行数
        /// </summary>
        public static int CountPathAgainstRules()
        {
            var sql = "SELECT COUNT(*) FROM EmpActPath P WHERE P.IsInValid=1";
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }

        public static int UpdateEmpPath(string empID, int index)
        {
            // index is a 1-based character position, and STUFF replaces that one character of
            // OpenPaths with '1'. For example, index 3 turns 0000 into 0010.
            var sql = string.Format(@"UPDATE EmpActPath SET OpenPaths=STUFF(OpenPaths,{0},1,'1') WHERE EmpID=@EmpID", index);
            return DataBaseCom._db.ExecuteNonQuery(sql, new { EmpID = empID });
        }

        public static int DeletePathAgainstRule(int empID)
        {
            var sql = string.Format(@"DELETE EmpActPath WHERE EmpID={0}", empID);
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }

        public static int ResetPathAgainstRule(int empID)
        {
            // Keeps the row but clears the flag, so the employee drops out of GetPathAgainstRules
            // and CountPathAgainstRules without losing OpenPaths.
            var sql = string.Format(@"UPDATE EmpActPath SET IsInValid=0 WHERE EmpID={0}",empID);
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 设置规则
        /// </summary>
        /// <param name="doorIDs"></param>
        /// <returns></returns>
        public static bool SetPathRule(List<string> doorIDs)
        {
            try
            {
                using (TransactionScope scope = new TransactionScope())
                {
                    // The delete runs first so the list passed in becomes the complete path. The
                    // scope is completed only after the last insert succeeds.
                    DataBaseCom._db.ExecuteNonQuery("DELETE ActionPath;");
                    int count = doorIDs.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // PathID is set explicitly to the list position plus one, so list order
                        // becomes path order 1, 2, 3, which GetPathRule sorts by. IDENTITY_INSERT
                        // is switched on around each insert to allow writing PathID.
                        var sql = string.Format(
                          @"SET IDENTITY_INSERT ActionPath ON
INSERT INTO ActionPath (PathID,DoorID)VALUES({0}, @DoorID)
SET IDENTITY_INSERT ActionPath OFF", i + 1);
                        // A null door ID is sent as an empty string.
                        DataBaseCom._db.ExecuteNonQuery(sql, new { DoorID = doorIDs[i] ?? string.Empty });
                    }
                    scope.Complete();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported to the caller as false instead of being
                // thrown.
                LogHelper.logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// 读取已设置好的门
        /// </summary>
        /// <returns></returns>
        public static DataTable GetPathRule()
        {
            // The inner joins drop path entries whose door or device no longer exists in DoorList
            // or DeviceList.
            var sql = @"select D.DoorID,D.GateInOut,D.IsFirstDoor,D.DoorName,DE.DeviceName from ActionPath P
INNER JOIN DoorList D ON P.DoorID = D.DoorID
INNER JOIN DeviceList DE ON DE.DeviceID = D.DeviceID
ORDER BY PathID ";

            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 读取未选中的门点
        /// </summary>
        /// <returns></returns>
        public static DataTable GetUnselectedDoor()
        {
            // The left join keeps doors that have no ActionPath row, and PathID IS NULL selects
            // exactly those.
            var sql = @"SELECT D.DoorID,D.GateInOut,D.IsFirstDoor,D.DoorName,DE.DeviceName FROM DoorList D
INNER JOIN DeviceList DE ON D.DeviceID=DE.DeviceID
LEFT JOIN ActionPath P ON P.DoorID=D.DoorID
WHERE P.PathID IS NULL";

            return DataBaseCom._db.ExecuteDataTable(sql);
        }
    }
}
