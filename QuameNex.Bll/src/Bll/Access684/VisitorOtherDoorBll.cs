/*
 * Records which extra doors a visitor may use in Visitor_OtherDoors and reads back the door IDs
 * for one visitor.
 */
using QuameNex.Common.Provider;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;

namespace QuameNex.Bll.Access684
{
    public class VisitorOtherDoorBll
    {
        public static VisitorOtherDoorBll Instance
        {
            get
            {
                return SingletonProvider<VisitorOtherDoorBll>.Instance;
            }
        }

        public void Add(int visitorID, List<int> doorIds)
        {
            // An empty list returns without touching the database; a null list throws
            // NullReferenceException here.
            if (doorIds.Count == 0)
            {
                return;
            }

            StringBuilder sbSql = new StringBuilder();
            foreach (var doorId in doorIds)
            {
                // With no column list, the values follow the table's column order, visitor ID
                // first and then door ID. Two doors give two statements joined into one batch that
                // a single ExecuteNonQuery call sends.
                sbSql.Append(string.Format("INSERT INTO Visitor_OtherDoors VALUES({0},{1});", visitorID, doorId));
            }
            DataBaseCom._db.ExecuteNonQuery(sbSql.ToString());
        }

        public List<int> Get(int visitorID)
        {
            string sql = string.Format("SELECT DoorID FROM Visitor_OtherDoors WHERE VisitorID={0}", visitorID);
            // Each row's single DoorID column is read as an int.
            return DataBaseCom._db.ExecuteReader<int>(sql).ToList();
        }
    }
}
