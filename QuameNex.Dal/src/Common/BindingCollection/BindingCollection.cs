/*
 * BindingList subclass that DataTableHelper.ToBind returns; the list constructor wraps the given
 * list, which ToBind copies first.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace BindingCollection
{
    /// <summary>
    /// 可绑定集合
    /// </summary>
    public class BindingCollection<T> : BindingList<T>
    {
        public BindingCollection()
        {
        }

        public BindingCollection(IList<T> list) : base(list)
        {
        }
    }
}
