/*
 * Writes port addresses for door numbers in LockStatusPort, sending all changes as one batch.
 */
using System.Collections.Generic;
using QuameNex.Model;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;

namespace QuameNex.Dal
{
    public class LockStatusPortDal : BaseRepository<LockStatusPort>
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static LockStatusPortDal Instance { get { return SingletonProvider<LockStatusPortDal>.Instance; } }


        /// <summary>
        /// 更新门号端口地址
        /// </summary>
        /// <param name="list"></param>
        public void Update(List<LockStatusPort> list)
        {
            string strSql = string.Empty;
            // Each item appends its own UPDATE ending in a semicolon, so two items give two
            // statements run in list order, and a repeated DoorNo ends up with the later PortAddr.
            foreach (LockStatusPort lockStatusPort in list)
            {
                strSql = string.Format(@"{0}UPDATE LockStatusPort SET PortAddr={1} WHERE DoorNo={2};", strSql, lockStatusPort.PortAddr, lockStatusPort.DoorNo);
            }

            // An empty list builds no SQL and makes no database call.
            if ( string.IsNullOrEmpty(strSql) ) return;
            DataBaseCom._db.ExecuteNonQuery(strSql);

        }

    }
}
