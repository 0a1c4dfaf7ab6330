/*
 * Data access for the Employee table, built on BaseRepository. It covers lookups by ID, number and
 * card, photo reads and writes, termination, history snapshots, and card assignment across four
 * card slots. Card lookups match a card held in any slot, CardID through CardID4. Slot 1 also
 * carries CardNo, which the issue path fills from Cardlist when the caller leaves it empty. The
 * shared instance comes from SingletonProvider.
 */
using System.Collections.Generic;
using System.Data;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;

namespace QuameNex.Dal
{
    public class EmployeeDal : BaseRepository<EmployeeModel>
    {
        public static EmployeeDal Instance { get { return SingletonProvider<EmployeeDal>.Instance; } }

        private const string CardMatch = "(CardID=@CardID OR CardID2=@CardID OR CardID3=@CardID OR CardID4=@CardID)";

        /// <summary>
        /// 选择器用人员表，DefaultPhoto = 'S'+部门名称（默认图片）
        /// </summary>
        public DataTable GetTableForSelect(string where)
        {
            // where is concatenated into the SQL as-is, so a non-empty value must begin with a
            // connector, e.g. " AND DptID=3"; an empty string returns every employee. COALESCE
            // makes DefaultPhoto 'S' when DptName is null, rather than null.
            string sql = "SELECT EmpID,EmpNo,EmpName,DptID,DptName,CardID,'S'+COALESCE(DptName,'') AS DefaultPhoto FROM Employee WHERE 1=1 " + where + " ORDER BY EmpNo";
            return _db.ExecuteDataTable(sql);
        }

        public IEnumerable<EmployeeModel> GetForSelect(string where)
        {
            return GetWhere(where);
        }

        public IEnumerable<EmployeeModel> GetAllEmp()
        {
            return GetAll();
        }

        public DataTable GetEmpByEmp(int empId)
        {
            return _db.ExecuteDataTable("SELECT * FROM Employee WHERE EmpID=@EmpID", new { EmpID = empId });
        }

        public DataTable GetEntity(int empId)
        {
            return GetEmpByEmp(empId);
        }

        /// <summary>
        /// 编号为 empno 的其他人员（empid 之外）
        /// </summary>
        public DataTable GetEmpByempno(string empno, int empid)
        {
            // A non-empty result means another employee already uses this number.
            return _db.ExecuteDataTable("SELECT EmpID,EmpNo,EmpName FROM Employee WHERE EmpNo=@EmpNo AND EmpID<>@EmpID", new { EmpNo = empno, EmpID = empid });
        }

        /// <summary>
        /// 四个卡槽中任一持有该卡的其他人员（empId 之外）
        /// </summary>
        public DataTable IsEmpByCardId(string cardId, int empId)
        {
            // A non-empty result means the card is already held in some slot by another employee.
            return _db.ExecuteDataTable("SELECT EmpID,EmpNo,EmpName FROM Employee WHERE " + CardMatch + " AND EmpID<>@EmpID", new { CardID = cardId, EmpID = empId });
        }

        public DataTable GetEmpByCardID(string cardId)
        {
            // When several employees hold the card, TOP 1 with ORDER BY EmpID returns the one with
            // the lowest EmpID.
            return _db.ExecuteDataTable("SELECT TOP 1 EmpID,CardNo,EmpNo,EmpName,DptName FROM Employee WHERE " + CardMatch + " ORDER BY EmpID", new { CardID = cardId });
        }

        public DataTable GetPhotoById(int empId)
        {
            return _db.ExecuteDataTable("SELECT Photo FROM Employee WHERE EmpID=@EmpID", new { EmpID = empId });
        }

        public DataTable GetPhoto1ById(int empId)
        {
            return _db.ExecuteDataTable("SELECT Photo1 FROM Employee WHERE EmpID=@EmpID", new { EmpID = empId });
        }

        public int UpdatePhotoByNo(string empNo, byte[] photo)
        {
            // Matches by EmpNo, so every row with that number is updated; returns the affected row
            // count.
            return _db.ExecuteNonQuery("UPDATE Employee SET Photo=@Photo WHERE EmpNo=@EmpNo", new { Photo = photo, EmpNo = empNo });
        }

        /// <summary>
        /// Shared by Terminate and BatchTerminate, so both write the same two columns.
        /// </summary>
        private const string TerminateSql = "UPDATE Employee SET TerminateDate=@TerminateDate,IsTerminated=@IsTerminated WHERE EmpID=@EmpID";

        public int Terminate(int empId, string terminateDate, int isTerminated)
        {
            return _db.ExecuteNonQuery(TerminateSql, new { TerminateDate = terminateDate, IsTerminated = isTerminated, EmpID = empId });
        }

        public void BatchTerminate(List<EmployeeModel> mods)
        {
            // Issues one UPDATE per model in list order; an empty list does nothing.
            foreach (var m in mods)
                _db.ExecuteNonQuery(TerminateSql, new { m.TerminateDate, m.IsTerminated, m.EmpID });
        }

        /// <summary>
        /// 人员历史（用于历史数据的查询）：type 1 新增，2 修改，3 删除
        /// </summary>
        public int Add_UpdateEmpModel(EmployeeModel model, int type)
        {
            // Copies the identity fields and all four card slots. UpdateTime is the application's
            // local clock, not the database server's.
            string sql = @"INSERT INTO Employee_History (EmpID,EmpNo,EmpName,DptID,DptName,CardID,CardID2,CardID3,CardID4,UpdateType,UpdateTime)
VALUES (@EmpID,@EmpNo,@EmpName,@DptID,@DptName,@CardID,@CardID2,@CardID3,@CardID4,@UpdateType,@UpdateTime)";
            return _db.ExecuteNonQuery(sql, new { model.EmpID, model.EmpNo, model.EmpName, model.DptID, model.DptName, model.CardID, model.CardID2, model.CardID3, model.CardID4, UpdateType = type, UpdateTime = System.DateTime.Now });
        }

        // 发卡：写入卡槽 N 及门禁/考勤标记；卡1同时写 CardNo（无则取卡库的 CardNo）
        public int UpdateCardidToIsStatus1(EmployeeModel model)
        {
            // NULLIF turns an empty or null CardNo into NULL, so COALESCE falls back to the
            // largest CardNo in Cardlist for that CardID; with no match, CardNo becomes NULL. E.g.
            // CardNo "" and a Cardlist row holding CardNo 1001 for the card stores 1001.
            return _db.ExecuteNonQuery("UPDATE Employee SET CardID=@CardID,CardNo=COALESCE(NULLIF(@CardNo,''),(SELECT MAX(CardNo) FROM Cardlist WHERE CardID=@CardID)),IsDoor=@IsDoor,IsCheck=@IsCheck WHERE EmpID=@EmpID",
                new { model.CardID, model.CardNo, model.IsDoor, model.IsCheck, model.EmpID });
        }

        /// <summary>
        /// Slots 2–4 go through SetCard with issue true, which writes the slot plus IsDoor and
        /// IsCheck, but never CardNo.
        /// </summary>
        public int UpdateCardidToIsStatus2(EmployeeModel model) { return SetCard("CardID2", model.CardID2, model, true); }
        public int UpdateCardidToIsStatus3(EmployeeModel model) { return SetCard("CardID3", model.CardID3, model, true); }
        public int UpdateCardidToIsStatus4(EmployeeModel model) { return SetCard("CardID4", model.CardID4, model, true); }

        // 退卡/换卡：按 EmpID 改写卡槽 N；卡1同时写 CardNo 与 IsDoor
        public int UpdateCardidById1(EmployeeModel model)
        {
            // Unlike the issue path, CardNo is written exactly as given with no Cardlist fallback,
            // and IsCheck is left unchanged.
            return _db.ExecuteNonQuery("UPDATE Employee SET CardID=@CardID,CardNo=@CardNo,IsDoor=@IsDoor WHERE EmpID=@EmpID",
                new { model.CardID, model.CardNo, model.IsDoor, model.EmpID });
        }

        /// <summary>
        /// With issue false, only the slot column changes; IsDoor and IsCheck keep their stored
        /// values.
        /// </summary>
        public int UpdateCardidById2(EmployeeModel model) { return SetCard("CardID2", model.CardID2, model, false); }
        public int UpdateCardidById3(EmployeeModel model) { return SetCard("CardID3", model.CardID3, model, false); }
        public int UpdateCardidById4(EmployeeModel model) { return SetCard("CardID4", model.CardID4, model, false); }

        private int SetCard(string column, string cardId, EmployeeModel model, bool issue)
        {
            // column is spliced into the SQL text, so it must be one of the fixed slot names
            // passed by the wrappers. E.g. issue true with CardID3 gives UPDATE Employee SET
            // CardID3=@CardID,IsDoor=@IsDoor,IsCheck=@IsCheck WHERE EmpID=@EmpID.
            string sql = "UPDATE Employee SET " + column + "=@CardID" + (issue ? ",IsDoor=@IsDoor,IsCheck=@IsCheck" : "") + " WHERE EmpID=@EmpID";
            return _db.ExecuteNonQuery(sql, new { CardID = cardId, model.IsDoor, model.IsCheck, model.EmpID });
        }
    }
}
