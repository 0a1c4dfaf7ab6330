/*
 * Helpers that split a DataTable into fixed-size batches and wrap a list for data binding.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BindingCollection;

namespace QuameNex.Common
{
    public static class DataTableHelper
    {
        /// <summary>按每包 size 行拆分（结构相同），空表返回空列表</summary>
        public static List<DataTable> SplitDataTable(DataTable dt, int size)
        {
            List<DataTable> list = new List<DataTable>();
            if (dt == null || size <= 0) return list;
            // Example: 45 rows with size 20 give tables of 20, 20 and 5 rows; Clone copies only
            // the schema, and ImportRow copies each row.
            for (int i = 0; i < dt.Rows.Count; i += size)
            {
                DataTable part = dt.Clone();
                for (int j = i; j < i + size && j < dt.Rows.Count; j++)
                    part.ImportRow(dt.Rows[j]);
                list.Add(part);
            }
            return list;
        }

        /// <summary>转成可绑定集合</summary>
        public static BindingCollection<T> ToBind<T>(IEnumerable<T> list, T bind)
        {
            // A null list gives an empty collection; the list is copied, so later changes to the
            // source are not seen.
            return new BindingCollection<T>(list == null ? new List<T>() : list.ToList());
        }
    }
}
