/*
 * Gives Print_ItemList rows a repository whose only own member is its Instance accessor.
 */
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Dal
{
    public class Print_ItemListDal : BaseRepository<Print_ItemList>
    {
        public static Print_ItemListDal Instance
        {
            get { return QuameNex.Common.Provider.SingletonProvider<Print_ItemListDal>.Instance; }
        }

    }
 }
