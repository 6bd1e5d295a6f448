using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welnodex.V16.Core.Interfaces.Utils.Sorting
{
    /// <summary>
    /// An observable collection that keeps its items in order when they are added with SortedAdd.
    /// Without a comparer the items' own order is used.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> _comparer;

        public SortedObservableCollection() : this(Comparer<T>.Default)
        {
        }

        public SortedObservableCollection(IComparer<T> comparer)
        {
            _comparer = comparer;
        }

        /// <summary>
        /// Inserts the item after every item that does not sort after it.
        /// </summary>
        public void SortedAdd(T item)
        {
            var index = 0;
            while (index < Count && _comparer.Compare(this[index], item) <= 0)
            {
                index++;
            }

            InsertItem(index, item);
        }
    }
}
