/*
 * Reads navigation menu entries by parent: each list method keeps the rows from the inherited
 * GetAll whose ParentID equals the argument and sorts them by Sortnum, one descending and one
 * ascending. The default parentid of 0 selects rows whose ParentID is 0. Unlike the other
 * repositories here, this class creates its own single instance with double-checked locking rather
 * than using SingletonProvider.
 */
using System.Collections.Generic;
using System.Linq;
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Dal
{
    /// <summary>
    /// 导航菜单
    /// </summary>    
    public class NavigationDal : BaseRepository<Navigation>
    {
        static readonly object syncObject = new object();
        static NavigationDal singleton;

        /// <summary>
        /// Private, so the Instance getter is the only place an object is created.
        /// </summary>
        NavigationDal() { }

        public static NavigationDal Instance
        {
            get
            {
                if (singleton == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each creating an instance.
                    lock (syncObject)
                    {
                        if (singleton == null)
                        {
                            singleton = new NavigationDal();
                        }
                    }
                }

                return singleton;
            }
        }

        /// <summary>
        /// 根据降序获得导航菜单
        /// </summary>
        /// <param name="parentid">父菜单</param>
        public IEnumerable<Navigation> GetListDesc(int parentid = 0)
        {
            return base.GetAll().Where(n => n.ParentID == parentid).OrderByDescending(n => n.Sortnum);
        }

        /// <summary>
        /// 根据升序获得导航菜单
        /// </summary>
        /// <param name="parentid">父菜单</param>
        public IEnumerable<Navigation> GetListAsc(int parentid = 0)
        {
            return base.GetAll().Where(n => n.ParentID == parentid).OrderBy(n => n.Sortnum);
        }
    }
}
