/*
 * Handles visitor reservations and visitor types. The reservation methods read rows with a
 * caller-built filter, mark reservations as arrived through IsComing, and count arrived ones per
 * EmpID. The visitor-type methods list, delete, rename and add types, and choose a single default
 * type. AddVisitorType assigns IDs itself as max+1 instead of relying on the identity column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Common.Data;
namespace QuameNex.Dal
{
    public class QuameNexVisitorReservationDal : BaseRepository<QuameNexVisitorReservationModel>
    {
        public static QuameNexVisitorReservationDal Instance
        {
            get
            {
                return SingletonProvider<QuameNexVisitorReservationDal>.Instance;
            }
        }
        /// <summary>
        /// strWhere is appended after "where 1=1", so it must start with a connector such as " and
        /// ..."; an empty string returns all rows.
        /// </summary>
        public global::System.Data.DataTable GetAllData(string strWhere)
        {
            string sql = " select EmpName,Sex,IDCard,Workaddr,Phone,DptName," +
                          "Remarks,CarNo,EndTime,Pnum,Carriedby,AccessDepartment," +
                          "AccessPerson,AccessPhone,AccessTel,AccessAddr,ReservationTime,ReservationUser,CardType " +

                             " from QuameNex_VisitorReservation where 1=1 "+strWhere;
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        public int UpdateComing(string EmpName, string IDcard) {

            // Every reservation that matches both the name and the ID card is flagged; quotes in
            // either value are doubled, and null is treated as empty.
            string sql = " update QuameNex_VisitorReservation set IsComing =1 where EmpName = '" + (EmpName ?? "").Replace("'", "''") + "' and IDcard='" + (IDcard ?? "").Replace("'", "''") + "'";

            return DataBaseCom._db.ExecuteNonQuery(sql);

        }

        public int UpdateComingByEmpID(string EmpID)
        {

            string sql = " update QuameNex_VisitorReservation set IsComing =1 where EmpID = '" + (EmpID ?? "").Replace("'", "''") + "'";

            return DataBaseCom._db.ExecuteNonQuery(sql);

        }

        public int GetComingByEmpID(string EmpID) {

          
            string sql = " select count(*) from QuameNex_VisitorReservation where IsComing =1 and EmpID = '" + (EmpID ?? "").Replace("'", "''") + "'";

            // count(*) always returns one row, so the scalar is a number; for example it returns 0
            // when no arrived reservation has this EmpID.
            return int.Parse( DataBaseCom._db.ExecuteScalar(sql).ToString());

        }

        public IEnumerable<Model.Visitor.VisitorType> GetAllVititorTypes()
        {
            return DataBaseCom._db.GetAll<Model.Visitor.VisitorType>();
        }

        public int DeleteVisitorType(int id)
        {
            // id is an int, so the formatted filter holds only digits.
            return DataBaseCom._db.DeleteWhere<Model.Visitor.VisitorType>(string.Format(" AND ID={0}",id));
        }

        public int UpdateVisitorType(Model.Visitor.VisitorType mod)
        {
            var sql = string.Format(@"UPDATE VisitorTypes SET Name='{0}' WHERE ID={1}",(mod.Name ?? "").Replace("'", "''"),mod.ID);
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }

        public int AddVisitorType(string name)
        {
            var safeName = (name ?? "").Replace("'", "''");
            // The batch runs only when no type has this name: it takes max(ID)+1 (1 for an empty
            // table) and turns IDENTITY_INSERT on just long enough to write that explicit ID.
            // SELECT @id then returns the new ID, or 0 when the name already existed, because @id
            // keeps its initial value.
            var sql = string.Format(@"DECLARE @count int=0,@id int=0
SELECT @count=COUNT(1) FROM VisitorTypes WHERE Name='{0}'
IF(@count=0) 
BEGIN
SELECT @id=ISNULL(MAX(ID),0)+1 FROM VisitorTypes
SET IDENTITY_INSERT VisitorTypes ON
INSERT INTO VisitorTypes (ID,Name) VALUES(@id,'{1}')
SET IDENTITY_INSERT VisitorTypes OFF
END
SELECT @id",safeName,safeName);
            // The unboxing cast needs an int, which @id is because it is declared int in the
            // batch.
            return (int)DataBaseCom._db.ExecuteScalar(sql);
        }

        public int SetDefaultVisitorType(int id)
        {
            // The first statement clears any current default and the second sets the new one; if
            // id matches no row, no type is left as the default.
            var sql = string.Format(@"UPDATE VisitorTypes SET IsDefault=0 WHERE IsDefault=1
UPDATE VisitorTypes SET IsDefault=1 WHERE ID={0} ", id);
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }

    }
}
