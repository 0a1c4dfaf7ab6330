/*
 * Pulls changed organizational units and users from Active Directory and writes them into the
 * Department and Employee tables. The constructor binds one DirectoryEntry from app settings, and
 * both search methods query it. Their lists have the shapes the two Sync methods take.
 * SyncDepartments loads the list into a temp table and lets one T-SQL batch update or add
 * departments. SyncEmployees works entry by entry through EmployeeDal and DepartmentDal.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Model;
using QuameNex.Model.AD;

namespace QuameNex.Dal
{
    public class ADDal
    {
        private DirectoryEntry _entry;

        public ADDal()
        {
            string path = System.Configuration.ConfigurationManager.AppSettings["ADDiretory"];
            string domain = System.Configuration.ConfigurationManager.AppSettings["ADUserDomain"];
            string username = System.Configuration.ConfigurationManager.AppSettings["ADUser"];
            string password = System.Configuration.ConfigurationManager.AppSettings["ADPwd"];

            _entry = new DirectoryEntry(
                        path,
                        string.Format(@"{0}\{1}", domain, username),
                        password);

            _entry.AuthenticationType = AuthenticationTypes.Secure;
        }

        public static ADDal Instance { get { return SingletonProvider<ADDal>.Instance; } }

        /// <summary>
        /// #Temp and #ToAdd are session temp tables, so every statement here runs on the one opened
        /// connection; on another connection they would not exist.
        /// </summary>
        public void SyncDepartments(List<ADDepartment> adDpts)
        {
            var db = (DataBaseCom._db as SqlServerDatabase);
            string sql = @"CREATE TABLE #Temp(ID varchar(64) not null,Name varchar(60) not null,ParentName varchar(60),rowNum int)";
            // Updates departments already linked in ADOUMapping, except any whose ParentName
            // matches no DptName, which the INNER JOIN drops. It then adds the unmapped rows one
            // by one in rowNum order through proc_AddDepartment, and records a mapping only for a
            // returned id above 0. With nothing to add, MAX yields NULL and the loop never runs.
            string sqlSync = @"UPDATE D SET DptName=T.Name,DptParntID=PD.DptID 
FROM Department D INNER JOIN ADOUMapping A ON A.DepartmentID=D.DptID
INNER JOIN #Temp T ON T.ID=A.objectGUID
INNER JOIN Department PD ON PD.DptName=T.ParentName

SELECT ROW_NUMBER() over(ORDER BY T.rowNum) RowNumber,T.ID,T.Name,T.ParentName INTO #ToAdd
FROM #Temp T LEFT JOIN ADOUMapping A ON T.ID=A.objectGUID WHERE A.DepartmentID IS NULL

DECLARE @rowNo INT ,@MaxRow INT,@nameValue varchar(60),@ID varchar(64),@parentNameValue varchar(60)
SELECT @rowNo=1,@MaxRow=MAX(RowNumber) FROM #ToAdd

WHILE(@rowNo<=@MaxRow)
BEGIN
 DECLARE @ret int
 SET @ret=0
 SELECT @ID=ID,@nameValue=Name,@parentNameValue=ParentName FROM #ToAdd WHERE RowNumber=@rowNo
 EXEC proc_AddDepartment @name=@nameValue,@parentName=@parentNameValue,@newId=@ret output
 IF(@ret>0)
	 BEGIN
		INSERT INTO ADOUMapping VALUES(@ID,@ret)
	 END
 SELECT @rowNo=@rowNo+1
END";
            using (var conn = db.GetConnection())
            {
                conn.Open();
                db.ExecuteNonQuery(sql, conn);

                for (int i = 0; i < adDpts.Count; i++)
                {

                    // rowNum is the list index, which fixes the order in which new departments are
                    // added; a null ParentName is formatted by string.Format as empty text.
                    string sqlInsert = String.Format(@"INSERT INTO #TEMP VALUES('{0}','{1}','{2}',{3})",
                        EscapeSql(adDpts[i].ID),
                        EscapeSql(adDpts[i].Name),
                        EscapeSql(adDpts[i].ParentName),
                        i);
                    db.ExecuteNonQuery(sqlInsert, conn);
                }

                db.ExecuteNonQuery(sqlSync, conn);
                //执行同步SQL
            }
        }

        /// <summary>
        /// An entry whose department name matches no Department row is skipped. An unknown EmpNo is
        /// inserted, and an existing employee gets only the columns that changed.
        /// </summary>
        public void SyncEmployees(List<ADEmployee> adEmps)
        {
            foreach (var ad in adEmps)
            {
                var emp = EmployeeDal.Instance.GetWhere(string.Format(" AND EmpNo='{0}'", EscapeSql(ad.EmpNo))).FirstOrDefault();
                var dpt = DepartmentDal.Instance.GetWhere(string.Format(" AND DptName='{0}'", EscapeSql(ad.DptName))).FirstOrDefault();
                if (dpt == null)
                    continue;

                if (emp == null)
                {
                    var newE = ad.ToDbModel();
                    newE.DptID = dpt.DptID;
                    EmployeeDal.Instance.InsertIdentityBy(newE, "empid");
                }
                else
                {
                    string fields = string.Empty;
                    if (emp.DptName != ad.DptName)//调部门判断
                    {
                        // A move into a full department skips the employee, name change included.
                        // LimitCount 10 with 10 present counts as full, while LimitCount 0 means
                        // no limit.
                        int existCount = EmployeeDal.Instance.CountWhere(new { DptID = dpt.DptID });
                        DepartmentModel mDpt = DepartmentDal.Instance.Get(dpt.DptID.ToString(), "DptID");
                        if (mDpt.LimitCount > 0 && existCount >= mDpt.LimitCount) // 已满员
                            continue;


                        emp.DptName = ad.DptName;
                        fields += string.Format(",DptID={0},DptName='{1}'", mDpt.DptID, EscapeSql(mDpt.DptName));
                    }
                    if (emp.EmpName != ad.EmpName)
                    {
                        emp.EmpName = ad.EmpName;
                        fields += string.Format(",EmpName='{0}'", EscapeSql(ad.EmpName));
                    }

                    // Each change added a leading comma, e.g. ",DptID=5,EmpName='A'"; trimming
                    // leaves a valid SET list, and an empty result means there is nothing to
                    // update.
                    fields = fields.Trim(new char[] { ',' });
                    if (!string.IsNullOrEmpty(fields))
                        EmployeeDal.Instance.UpdateFields("Employee", fields, string.Format(" AND EmpID={0}", emp.EmpID));
                }
            }
        }

        /// <summary>
        /// 读取域活动目录的OU
        /// </summary>
        /// <param name="changeStartDate"></param>
        /// <returns></returns>
        public List<ADDepartment> GetADChangedDepartments(DateTime changeStartDate)
        {
            List<ADDepartment> result = new List<ADDepartment>();

            try
            {
                _entry.RefreshCache();

                DirectorySearcher searcher = new DirectorySearcher(_entry);
                // The clock part is fixed at 000000, so changes from the start of that calendar
                // day are included; the date is formatted as given, with no time-zone conversion.
                searcher.Filter = string.Format("(&(objectClass=organizationalUnit)(whenChanged>={0}))", changeStartDate.ToString("yyyyMMdd000000.0Z"));
                SearchResultCollection entries = searcher.FindAll();
                foreach (SearchResult item in entries)
                {
                    DirectoryEntry entry = item.GetDirectoryEntry();
                    ADDepartment ad = new ADDepartment()
                    {
                        Name = entry.Properties["name"].Value.ToString(),
                        ID = bytArrToGuidStr((byte[])entry.Properties["objectGUID"].Value),
                    };

                    ad.DN = entry.Properties["distinguishedName"].Value.ToString();

                    // The parent is the second DN part: OU=A,OU=B,DC=x,DC=y gives OU=B, and
                    // dropping the first three characters gives B. An OU directly under a DC part
                    // keeps ParentName null.
                    string parent = entry.Properties["distinguishedName"].Value.ToString().Split(',')[1];
                    if (parent.StartsWith("OU"))
                    {
                        ad.ParentName = parent.Remove(0, 3);
                    }
                    result.Add(ad);
                }
                // If the search fails, the catch below returns whatever was gathered before the
                // failure, unsorted.
                return result.OrderBy(x => x.ReverseDN).ToList();
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("读取AD失败", ex);
                return result;
            }
        }

        /// <summary>
        /// Writes each byte as a backslash and two lowercase hex digits, so {0x0A, 0xFF} gives
        /// \0a\ff; 16 bytes make 48 characters, which fits the varchar(64) ID column.
        /// </summary>
        private string bytArrToGuidStr(byte[] arr)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var v in arr)
            {
                sb.Append(@"\");
                sb.Append(v.ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 读取域活动目录变化的人员
        /// </summary>
        /// <returns></returns>
        public List<ADEmployee> GetADChangedEmployees(DateTime changeStartDate)
        {
            List<ADEmployee> result = new List<ADEmployee>();
            try
            {
                _entry.RefreshCache();
                DirectorySearcher searcher = new DirectorySearcher(_entry);
                // Only users that have a pager value are searched for; pager becomes EmpNo, and
                // entries lacking a department are dropped below.
                searcher.Filter = string.Format("(&(objectCategory=person)(objectClass=user)(pager=*)(whenChanged>={0}))", changeStartDate.ToString("yyyyMMdd000000.0Z"));
                SearchResultCollection entries = searcher.FindAll();
                foreach (SearchResult item in entries)
                {
                    DirectoryEntry entry = item.GetDirectoryEntry();
                    var value1 = entry.Properties["pager"].Value;
                    object value2 = entry.Properties["department"].Value;

                    if (value1 != null && value2 != null)
                    {
                        result.Add(
                       new ADEmployee()
                       {
                           EmpNo = value1.ToString(),
                           EmpName = entry.Properties["cn"].Value.ToString(),
                           DptName = value2.ToString()
                       });
                    }

                }
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error("读取AD失败", ex);
                return result;
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside '...' literals, so a'b becomes a''b; null stays
        /// null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
