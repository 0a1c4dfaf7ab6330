/*
 * Edits, deletes and adds FaceDevAreas rows, each carrying a parent id PID and a TreeLevel.
 */
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Dal
{
    public class FaceAreasDal : BaseRepository<FaceAreaModel>
    {
        public static FaceAreasDal Instance { get { return SingletonProvider<FaceAreasDal>.Instance; } }

        public int Edit(FaceAreaModel mod)
        {
            string sql = @"UPDATE FaceDevAreas SET Name=@Name,PID=@PID,TreeLevel=@TreeLevel WHERE ID=@ID";
            // A null Name is stored as empty text.
            return DataBaseCom._db.ExecuteNonQuery(sql, new { Name = mod.Name ?? string.Empty, PID = mod.PID, TreeLevel = mod.TreeLevel, ID = mod.ID });
        }

        public int Delete(int id)
        {
            string sql = string.Format("DELETE FaceDevAreas WHERE ID={0}", id);
            return DataBaseCom._db.ExecuteNonQuery(sql);
        }

        public int Add(FaceAreaModel mod)
        {
            // Returns whatever InsertIdentityBy returns for the "id" identity column.
            return DataBaseCom._db.InsertIdentityBy(mod, "id");
        }
    }
}
