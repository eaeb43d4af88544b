/*
 * ObservableCollection kept sorted by a supplied comparer: Add inserts each item at its sorted
 * position, under a lock on the collection. Add and Clear hide the base members with new, so they
 * apply only when called through this type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TurboVUiForms
{
    public class OrderedObservableCollection<T> : ObservableCollection<T>
    {
        private IComparer<T> comparer;
        public OrderedObservableCollection(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

		public new void Clear()
		{
			lock (this) {
				base.Clear();
			}
		}

        public new void Add(T item)
        {
            lock (this)
            {
                if (this.Count == 0)
                    base.Add(item);
                else
                {
                    int index = GetInsertIndex(item);
                    base.Insert(index, item);
                }
            }
        }

        private int GetInsertIndex(T insertItem)
        {
            int curIndex = 0;
            foreach(T t in this)
            {
                // Linear scan that stops at the first element comparing greater, so equal items
                // keep arrival order; adding 3 to [1,3,5] returns index 2, after the existing 3,
                // and a largest item gets Count.
                if(comparer.Compare(insertItem,t) < 0)
                {
                    return curIndex;
                }
                curIndex++;
            }
            return curIndex;
        }
    }
}
