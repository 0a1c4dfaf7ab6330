/*
 * Reads and writes the names of a device's inner entries in InnerDev. Names are read in InnerIndex
 * order. Saving either updates InnerIndex 1 to 5 when the device already has rows, or inserts five
 * rows with explicit IDs when it has none.
 */
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuameNex.Model.Access684;

namespace QuameNex.Dal.Access684
{
    /// <summary>
    /// InnerDev DAL类
    /// </summary>
    public class InnerDevDal : BaseRepository<InnerDev>
    {
        #region boilerplate

        public static InnerDevDal Instance { get => SingletonProvider<InnerDevDal>.Instance; }

        #endregion

        /// <summary>
        /// 根据设备ID，返回RTE名称列表
        /// </summary>
        /// <param name="devId">设备ID</param>
        /// <returns>返回列表</returns>
        public List<string> GetNames(int devId)
        {
            List<string> result = new List<string>();
            // Sorting by InnerIndex makes list position follow the index, so the name for index 1
            // comes first.
            string strSql = string.Format(@"SELECT Name FROM InnerDev WHERE DeviceID={0} ORDER BY InnerIndex", devId);

            foreach (DataRow row in QuameNex.Common.Data.DataBaseCom._db.ExecuteDataTable(strSql).Rows)
            {
                result.Add((row[0]).ToString());
            }

            return result;
        }

        public void Update(List<string> names, int devId)
        {
            // names must hold at least five entries, because positions 0 to 4 are read. A null
            // entry becomes empty text, and single quotes are doubled for the literals.
            List<string> safeNames = names.Select(n => (n ?? string.Empty).Replace("'", "''")).ToList();
            // If the device has rows, names 1 to 5 go to InnerIndex 1 to 5. Otherwise new IDs
            // continue from the table's highest ID: with a max ID of 40 the rows get 41 to 45, and
            // an empty table gives 2 to 6. IDENTITY_INSERT is on only around these inserts.
            string strSql = string.Format(@"IF((SELECT COUNT(*) FROM InnerDev WHERE DeviceID={0})>0)
	BEGIN 
		UPDATE InnerDev SET Name='{1}' WHERE DeviceID={0} AND InnerIndex=1;
		UPDATE InnerDev SET Name='{2}' WHERE DeviceID={0} AND InnerIndex=2;
		UPDATE InnerDev SET Name='{3}' WHERE DeviceID={0} AND InnerIndex=3;
		UPDATE InnerDev SET Name='{4}' WHERE DeviceID={0} AND InnerIndex=4;
		UPDATE InnerDev SET Name='{5}' WHERE DeviceID={0} AND InnerIndex=5;
	END
ELSE 
	BEGIN
		DECLARE @MaxId INT = 0;
		SELECT @MaxId = MAX(ID) FROM InnerDev;
        IF(@MaxId IS NULL) SET @MaxId=1;
		SET IDENTITY_INSERT [dbo].[InnerDev] ON 
		INSERT INTO InnerDev(ID,DeviceID,InnerIndex,Name) VALUES(@MaxId+1,{0},1,'{1}');
		INSERT INTO InnerDev(ID,DeviceID,InnerIndex,Name) VALUES(@MaxId+2,{0},2,'{2}');
		INSERT INTO InnerDev(ID,DeviceID,InnerIndex,Name) VALUES(@MaxId+3,{0},3,'{3}');
		INSERT INTO InnerDev(ID,DeviceID,InnerIndex,Name) VALUES(@MaxId+4,{0},4,'{4}');
		INSERT INTO InnerDev(ID,DeviceID,InnerIndex,Name) VALUES(@MaxId+5,{0},5,'{5}');
		SET IDENTITY_INSERT [dbo].[InnerDev] OFF 
	END", devId, safeNames[0], safeNames[1], safeNames[2], safeNames[3], safeNames[4]);

            QuameNex.Common.Data.DataBaseCom._db.ExecuteNonQuery(strSql);
        }
    }
}
