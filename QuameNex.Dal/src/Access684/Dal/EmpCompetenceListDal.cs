/*
 * Reads and updates the EmpCompetenceList table, whose rows tie an employee and a card number to a
 * permission group under a Category value. Queries join CompetenceListD to find which devices a
 * group reaches, and join Employee for the name and the extra card columns. They return DataTables
 * whose aliases (CardID, Passwd, PermID, Name) are shared across methods, and the
 * RecordFromEnum.人员 variants take PermID from PresonPrmID instead of the group ID. Every method
 * that takes a comma-separated ID string passes it through ToIdList before splicing it into an IN
 * list. All SQL runs through DataBaseCom._db, with some values bound as @ parameters and others
 * formatted into the text.
 */
using System;
using System.Linq;
using System.Globalization;
using QuameNex.Common.Data;
using QuameNex.Access684.Model;
using System.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Dal
{
    /// <summary>
    /// 权限
    /// </summary>
    public class EmpCompetenceListDal : BaseRepository<EmpCompetenceListModel>
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static EmpCompetenceListDal Instance
        {
            get { return SingletonProvider<EmpCompetenceListDal>.Instance; }
        }

        /// <summary>
        /// 删除指定权限
        /// </summary>
        /// <param name="CompetenceGroupDID"></param>
        /// <returns></returns>
        public int DeleteEmpCompetenceListBy(Int32 CompetenceGroupDID)
        {
            string strSql = "delete EmpCompetenceList where CompetenceGroupDID=@CompetenceGroupDID";
            // Removes every row of the group regardless of employee or category, and returns what
            // ExecuteNonQuery reports.
            return DataBaseCom._db.ExecuteNonQuery(strSql, new { CompetenceGroupDID });
        }


        public int UpdateEmpCompetenceListTo(EmpCompetenceListModel entity)
        {
            // Only CardNo is bound as a parameter. The group, counts, period end and open time are
            // formatted into the SQL text by string.Format, so their text form follows the current
            // culture, and the two quoted values must read as values the database accepts.
            // UserState is reset to 0, and every row with this EmployeeID and Category is changed,
            // not just one.
            string strSql = string.Format(@"update EmpCompetenceList set CompetenceGroupDID={0},CardNo=@CardNo,UserState=0,
                                            ValidTimes={1},ValidPeriodEnd='{2}',OpenDoorTime='{3}'
                                            where EmployeeID={4} and Category={5}", entity.CompetenceGroupDID
                                                 , entity.ValidTimes, entity.ValidPeriodEnd, entity.OpenDoorTime
                                                 , entity.EmployeeID, entity.Category);
            // A null CardNo is stored as an empty string rather than NULL.
            return DataBaseCom._db.ExecuteNonQuery(strSql, new { CardNo = entity.CardNo ?? string.Empty });
        }

        public DataTable GetEmpCompetenceListBy(Int32 DeviceID, string EmpIDS,int category)
        {
            // Normalises the list, e.g. " 12,'7', ,3" becomes "12,7,3"; a non-integer piece throws
            // before any SQL runs.
            EmpIDS = ToIdList(EmpIDS);
            // The inner joins drop permission rows whose employee is missing or whose group has no
            // CompetenceListD row for the device. They also yield one output row per matching
            // CompetenceListD row, so a group listed twice for the device returns each permission
            // twice.
            string strSql = string.Format(@"select EC.CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,
                            ValidTimes,ValidPeriodEnd,OpenDoorTime,CompetenceListD.CompetenceGroupDID as PermID,
                            E.EmpName as Name,E.CardID AS CardID1,E.CardID2,E.CardID3,E.CardID4,EC.DuressPwd,ValidPeriodStart
                            from EmpCompetenceList EC
                            inner join CompetenceListD on EC.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            INNER JOIN Employee E ON E.EmpID=EC.EmployeeID
                            where CompetenceListD.DeviceID=@DeviceID and EC.EmployeeID in ({0}) and EC.Category={1}
                            order by EC.EmpCompetenceID asc", EmpIDS,category);
            // This variant replaces the whole query: the selected columns are the same, but PermID
            // is read from EC.PresonPrmID instead of the group ID.
            if (category == (int)RecordFromEnum.人员)//人员权限不 要拿卡号
            {
                strSql = string.Format(@"select EC.CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,
                                    ValidTimes,ValidPeriodEnd,OpenDoorTime,PresonPrmID as PermID,EC.DuressPwd,
                                    E.EmpName as Name,E.CardID AS CardID1,E.CardID2,E.CardID3,E.CardID4,ValidPeriodStart
                                    from EmpCompetenceList EC
                                    inner join CompetenceListD on EC.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                                    INNER JOIN Employee E ON E.EmpID=EC.EmployeeID
                                    where CompetenceListD.DeviceID=@DeviceID and EC.EmployeeID in ({0}) and EC.Category={1}
                                    order by EC.EmpCompetenceID asc", EmpIDS, category);
            }
            // DeviceID is the only bound parameter; the ID list and category are already in the
            // text.
            return DataBaseCom._db.ExecuteDataTable(strSql, new { DeviceID });
        }

        public DataTable GetEmpCompetenceListByToPermID(Int32 DeviceID, string EmpIDS,int category)
        {
            EmpIDS = ToIdList(EmpIDS);
            // DISTINCT and GROUP BY both collapse the result to one row per group ID, giving the
            // set of groups these employees hold on the device in the given category.
            string strSql = string.Format(@"select distinct CompetenceListD.CompetenceGroupDID as PermID 
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CompetenceListD.DeviceID=@DeviceID
                            and EmpCompetenceList.EmployeeID in ({0}) and Category={1} 
                            group by CompetenceListD.CompetenceGroupDID", EmpIDS, category);
            return DataBaseCom._db.ExecuteDataTable(strSql, new { DeviceID });
        }


        public DataTable GetEmpCompetenceListBy(Int32 DeviceID, int category = (int)RecordFromEnum.员工)
        {
            // Unlike the ID-list overload, this takes every employee on the device and keeps only
            // UserState 0. It skips rows whose CardNo is empty or NULL, because NULL <> '' is not
            // true, and it has no ORDER BY. The format string has no placeholders, so
            // string.Format returns it unchanged.
            string strSql = string.Format(@"select EC.CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,
                            ValidTimes,ValidPeriodEnd,OpenDoorTime,CompetenceListD.CompetenceGroupDID as PermID,
                            E.EmpName as Name,E.CardID AS CardID1,E.CardID2,E.CardID3,E.CardID4,EC.DuressPwd,ValidPeriodStart
                            from EmpCompetenceList EC
                            inner join CompetenceListD on EC.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            inner join Employee E on EC.EmployeeID = E.EmpID
                            where CompetenceListD.DeviceID=@DeviceID " + " and EC.CardNo <>" + "''" + " and Category=@Category" +
                            @"
                            AND UserState=0");
            // The 人员 query drops the Name column and the UserState filter, reads PermID from
            // PresonPrmID and sorts by EmpCompetenceID; the category argument goes unused by the
            // format because Category is still bound as @Category.
            if (category == (int)RecordFromEnum.人员)////人员权限不 要拿卡号
            {
                strSql = string.Format(@"select EC.CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,
                                    ValidTimes,ValidPeriodEnd,OpenDoorTime,PresonPrmID as PermID,EC.DuressPwd,
                                    E.CardID AS CardID1,E.CardID2,E.CardID3,E.CardID4,ValidPeriodStart
                                    from EmpCompetenceList EC
                                    inner join CompetenceListD on EC.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                                    inner join Employee E on EC.EmployeeID = E.EmpID
                                    where CompetenceListD.DeviceID=@DeviceID and EC.CardNo <>'' and Category=@Category  
                                    order by EC.EmpCompetenceID asc", category);
            }
            // Both variants bind DeviceID and Category, so one parameter object serves either
            // query.
            return DataBaseCom._db.ExecuteDataTable(strSql, new { DeviceID, Category = category });
        }

        public DataTable GetEmpCompetenceListByToPermID(Int32 DeviceID, int category = (int)RecordFromEnum.员工)
        {
            // Lists the groups reaching the device for rows with a non-empty CardNo in the
            // category. No UserState filter applies here, so it can name groups for which the
            // companion GetEmpCompetenceListBy overload returns no rows.
            string strSql = string.Format(@"select distinct CompetenceListD.CompetenceGroupDID as PermID 
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CompetenceListD.DeviceID=@DeviceID " + " and CardNo <>" + "''" + " and Category=@Category" +
                            @" group by CompetenceListD.CompetenceGroupDID");
            return DataBaseCom._db.ExecuteDataTable(strSql, new { DeviceID, Category = category });
        }

        /// <summary>
        /// 获取人员权限
        /// </summary>
        /// <param name="EmpIDS"></param>
        /// <returns></returns>
        public DataTable GetEmpCompetenceByCardNos(string EmpIDS,int category)
        {
            EmpIDS = ToIdList(EmpIDS);
            // Filters by EmployeeID, not by card number, and has no device filter, so a group
            // mapped to several devices yields a row per CompetenceListD row. Name comes from a
            // correlated subquery, so a row whose employee is missing still appears with a NULL
            // Name.
            string strSql = string.Format(@"select CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,
                            ValidTimes,ValidPeriodEnd,OpenDoorTime,CompetenceListD.CompetenceGroupDID as PermID,
                            (select EmpName from Employee where EmpID=EmpCompetenceList.EmployeeID) as Name
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where EmpCompetenceList.EmployeeID in ({0}) and EmpCompetenceList.Category={1}
                            order by EmpCompetenceID asc", EmpIDS,category);
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        public DataTable GetByEmpIDsAndGroupID(int groupID,string EmpIDS,int category)
        {
            EmpIDS = ToIdList(EmpIDS);
            // Filters EC by group ID directly without CompetenceListD, so each matching permission
            // row appears once. DuressPwd here is read from Employee, not from EmpCompetenceList
            // as in the device queries.
            string strSql = string.Format(@"select EC.CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,E.CardID AS CardID1,E.CardID2,E.CardID3,E.CardID4,
ValidTimes,ValidPeriodEnd,OpenDoorTime,CompetenceGroupDID as PermID,E.EmpName as Name,E.DuressPwd,ValidPeriodStart
from EmpCompetenceList EC INNER JOIN Employee E ON EC.EmployeeID=E.EmpID
where CompetenceGroupDID={0} AND EmployeeID in ({1}) and Category={2}
order by EmpCompetenceID asc", groupID, EmpIDS,category);

            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        public DataTable GetByEmpCompetenceIDs(string empCompetenceIDs)
        {
            empCompetenceIDs = ToIdList(empCompetenceIDs);
            // Joining CompetenceListD adds DeviceID and repeats each permission row once per
            // device its group is mapped to; a row whose group has no device mapping is left out.
            string strSql = string.Format(@"select EC.CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,
ValidTimes,ValidPeriodEnd,OpenDoorTime,EC.CompetenceGroupDID as PermID,
E.EmpName as Name,CD.DeviceID,E.CardID AS CardID1,E.CardID2,E.CardID3,E.CardID4
from EmpCompetenceList EC INNER JOIN Employee E ON EC.EmployeeID=E.EmpID
INNER JOIN CompetenceListD CD ON CD.CompetenceGroupDID=EC.CompetenceGroupDID
where EC.EmpCompetenceID IN ({0}) order by EmpCompetenceID asc", empCompetenceIDs);

            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 获取人员权限
        /// </summary>
        /// <param name="EmpIDS"></param>
        /// <returns></returns>
        public DataTable GetEmpCompetenceByCardNosToPermID(string EmpIDS,int category)
        {
            EmpIDS = ToIdList(EmpIDS);
            // Gives the same group set as the device-filtered ToPermID overload, but across all
            // devices.
            string strSql = string.Format(@"select distinct CompetenceListD.CompetenceGroupDID as PermID
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where EmployeeID in ({0}) and Category={1}
                            group by CompetenceListD.CompetenceGroupDID", EmpIDS, category);
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 判断授权表有没有一人多卡下发的权限
        /// </summary>
        /// <param name="empIds">员工编号</param>
        /// <returns></returns>
        public DataTable GetEmpCompetenceList(string empIds)
        {
            empIds = ToIdList(empIds);
            // Returns every column of the employees' rows in every category.
            string strSql = "select * from  EmpCompetenceList where EmployeeID in(" + empIds + ")";
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 通过权限组获取控制器ID
        /// </summary>
        /// <param name="CompetenceGroupID"></param>
        /// <returns></returns>
        public DataTable GetDeviceCompetenceListTo(Int32 CompetenceGroupID)
        {
            // DISTINCT collapses the several CompetenceListD rows a group may have per device into
            // one row per device.
            string strSql = "select distinct DeviceID from CompetenceListD where CompetenceGroupDID=@CompetenceGroupID";
            return DataBaseCom._db.ExecuteDataTable(strSql, new { CompetenceGroupID });
        }

        /// <summary>
        /// 根据权限类型，获取权限组合
        /// </summary>
        /// <param name="category">权限类型</param>
        /// <returns></returns>
        public DataTable GetEmpCompetenceBy(string CardNo, int category)
        {
            // DISTINCT applies to the whole select list, not just CardNo, and CardNo is returned
            // twice (as CardNo and CardID). Rows that differ only in which CompetenceListD row
            // matched are identical and collapse into one. IsNull(Category,0) lets rows with a
            // NULL Category match when category is 0.
            string strSql = string.Format(@"select distinct(CardNo), CardNo as CardID,PassWord as Passwd,UserState,ISNULL(Arming,0) as Arming,
                            ValidTimes,ValidPeriodEnd,OpenDoorTime,CompetenceListD.CompetenceGroupDID as PermID,
                            (select EmpName from Employee where EmpID=EmpCompetenceList.EmployeeID) as Name
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CardNo=@CardNo and IsNull(Category,0)=@Category
                            order by EmpCompetenceList.CardNo asc");
            return DataBaseCom._db.ExecuteDataTable(strSql, new { CardNo, Category = category });
        }

        public DataTable GetEmpCompetenceByToPermID(string CardNo, int category)
        {
            // Category is compared without IsNull here, so a NULL-category row never matches, even
            // when category is 0.
            string strSql = string.Format(@"select distinct CompetenceListD.CompetenceGroupDID as PermID
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CardNo=@CardNo and Category=@Category
                            group by CompetenceListD.CompetenceGroupDID");
            return DataBaseCom._db.ExecuteDataTable(strSql, new { CardNo, Category = category });
        }
        /// <summary>
        ///根据权限类型获取卡号
        /// </summary>
        /// <param name="EmpCompetenceID">自增长ID</param>
        /// <param name="category">权限类型</param>
        /// <returns></returns>
        public string GetCardIDBy(int EmpCompetenceID, int category)
        {
            string strCardID = string.Empty;
            // string.Format has nothing to substitute; both values are bound as parameters.
            string strsql = string.Format(@"select CardNo from EmpCompetenceList where EmpCompetenceID=@EmpCompetenceID AND Category=@Category");
            var dt = DataBaseCom._db.ExecuteDataTable(strsql, new { EmpCompetenceID, Category = category });
            if (dt.Rows.Count > 0)
            {
                // Only the first row is read. A NULL CardNo gives an empty string because DBNull's
                // ToString returns "", the same result as when no row matches.
                strCardID = dt.Rows[0][0].ToString();
            }
            return strCardID;
        }
        /// <summary>
        /// 更新权限的下发状态
        /// </summary>
        /// <param name="EmployeeID">员工编号</param>
        /// <returns></returns>
        public int UpdateIsDownload(int EmployeeID)
        {
            // Clears the flag on all of the employee's rows in every category.
            string strsql = @"update EmpCompetenceList set IsDownload=0 where EmployeeID=@EmployeeID";

            return DataBaseCom._db.ExecuteNonQuery(strsql, new { EmployeeID });
        }

        /// <summary>
        /// 查询信息记录
        /// </summary>
        /// <param name="strWhere">查询条件</param>
        /// <param name="category">权限类型</param>
        /// <returns></returns>
        public DataTable SelectEmpNew(string strWhere, int category = (int)RecordFromEnum.员工)
        {
            // Any category other than RecordFromEnum.员工 selects the person view.
            string ComName = category == (int)RecordFromEnum.员工 ? "vCompetenceEmp684" : "vCompetenceEmpPerson684";
            // strWhere is appended after "where 1=1", so it must be empty, which returns the whole
            // view, or begin with AND, e.g. " and X=1".
            string strSql = string.Format(@"select * from " + ComName + " where 1=1 {0}", strWhere);
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 一人一卡用到
        /// </summary>
        /// <param name="cardNo"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public DataTable GetEntityByCardNo(string cardNo, int category)
        {
            // There is no ORDER BY, so when several rows share the card and category, which one
            // comes back is up to the database.
            string strSql = @"select top 1 * from EmpCompetenceList where cardNo=@cardNo and category=@category";
            return DataBaseCom._db.ExecuteDataTable(strSql, new { cardNo, category });
        }

        /// <summary>
        /// 获取人员权限
        /// </summary>
        /// <param name="EmpIDS"></param>
        /// <returns></returns>
        public DataTable GetEmpCompetenceByCardNosPreson(string EmpIDS, int category)
        {
            EmpIDS = ToIdList(EmpIDS);
            // There is no CompetenceListD join, and PermID comes from PresonPrmID, so each
            // matching row appears once whatever devices its group reaches. Name uses a correlated
            // subquery and stays NULL when the employee is missing.
            string strSql = string.Format(@"select CardNo as CardID,PassWord as Passwd,DuressPwd,UserState,ISNULL(Arming,0) as Arming,
                            ValidTimes,ValidPeriodEnd,OpenDoorTime,EmpCompetenceList.PresonPrmID as PermID,
                            (select EmpName from Employee where EmpID=EmpCompetenceList.EmployeeID) as Name
                            from EmpCompetenceList
                            where EmployeeID in ({0}) and Category={1}
                            order by EmpCompetenceID asc", EmpIDS, category);
            return DataBaseCom._db.ExecuteDataTable(strSql);
        }

        /// <summary>
        /// 更新卡号
        /// </summary>
        /// <param name="cardNo"></param>
        /// <param name="newCardNo"></param>
        /// <returns></returns>
        public int UpdateCardNo(string cardNo, string newCardNo)
        {
            // Renames the card on every row holding it, across all employees and categories.
            string strSql = "update EmpCompetenceList set CardNo=@newCardNo where CardNo=@CardNo";
            return DataBaseCom._db.ExecuteNonQuery(strSql, new { newCardNo, CardNo = cardNo });
        }

        /// <summary>
        /// 获取信息记录
        /// </summary>
        /// <param name="EmpIDS">员工信息编号</param>
        /// <param name="category">权限类型</param>
        /// <returns></returns>
        public DataTable GetEmpCompetenceByCardNos(string EmpIDS, int category,string cardNo)
        {
            EmpIDS = ToIdList(EmpIDS);
            // A null cardNo is bound as an empty string, so only rows with an empty CardNo match,
            // not NULL ones. Unlike the two-argument overload, this returns Category and omits
            // Arming and Name.
            string strSql = string.Format(@"select CardNo as CardID,PassWord as Passwd,UserState,
                            ValidTimes,ValidPeriodEnd,OpenDoorTime,CompetenceListD.CompetenceGroupDID as PermID,Category
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where EmployeeID in ({0}) and category={1} and CardNo =@CardNo
                            order by EmpCompetenceID asc", EmpIDS, category);
            return DataBaseCom._db.ExecuteDataTable(strSql, new { CardNo = cardNo ?? string.Empty });
        }

        #region 删除
        /// <summary>
        /// 删除权限
        /// </summary>
        /// <param name="CardID">卡号</param>
        /// <param name="EmpID">员工编号</param>
        /// <returns></returns>
        public int DeleteEmpCompetenceBy(String CardID, int EmpID)
        {
            // Deletes the employee's rows for that card in every category.
            string strSql = "delete EmpCompetenceList where EmployeeID=@EmployeeID and CardNo=@CardID";
            return DataBaseCom._db.ExecuteNonQuery(strSql, new { CardID, EmployeeID = EmpID });
        }

        public int Delete(int ID)
        {
            string strSqlString = string.Format("DELETE EmpCompetenceList WHERE EmpCompetenceID={0}",ID);
            return DataBaseCom._db.ExecuteNonQuery(strSqlString);
        }

        public int Delete(string IDs)
        {
            // A non-integer piece makes ToIdList throw before anything is deleted; a null or empty
            // IDs string is passed on unchanged.
            IDs = ToIdList(IDs);
            string strSqlString = string.Format("DELETE EmpCompetenceList WHERE EmpCompetenceID IN({0})", IDs);
            return DataBaseCom._db.ExecuteNonQuery(strSqlString);
        }
        #endregion

        /// <summary>
        /// Splits on commas, trims spaces and single quotes from each piece, drops pieces left
        /// empty, parses the rest as invariant-culture integers and rejoins them with commas.
        /// Because each number is re-rendered, "007,+5" becomes "7,5". int.Parse throws
        /// FormatException on text such as "a1" and OverflowException beyond Int32 range. Null or
        /// empty input is returned as is, without parsing.
        /// </summary>
        private static string ToIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids)) return ids;
            return string.Join(",", ids.Split(',')
                .Select(s => s.Trim(' ', '\''))
                .Where(s => s.Length > 0)
                .Select(s => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))
                .ToArray());
        }
    }
}
