/*
 * Wraps a List<T> and raises ListOperation after each change: Add and Remove pass the item,
 * RemoveAt passes the removed item, and Clear passes default(T). Enumeration walks a snapshot
 * array, so changing the list inside a foreach does not disturb the loop.
 */
using System.Collections.Generic;

namespace ValneTia
{ 
    public class ObservableList<T> : IEnumerable<T>
    {
        private readonly List<T> list;

        public ObservableList()
        {
            this.list = new List<T>();
        }

        public event ListOperationHandler<T> ListOperation;

        public void Add(T t)
        {
            this.list.Add(t);
            this.OnOperation(ListOp.Add, t);
        }

        public bool Remove(T t)
        {
            // No event is raised when the item was not found, so handlers see only actual
            // removals.
            bool r = this.list.Remove(t);
            if (r)
            {
                this.OnOperation(ListOp.Remove, t);
            }
            return r;
        }

        public void RemoveAt(int index)
        {
            // The item is read before removal so the handler can be given it; an index out of
            // range throws before the list changes.
            T old = this.list[index];
            this.list.RemoveAt(index);
            this.OnOperation(ListOp.Remove, old);
        }

        public void Clear()
        {
            this.list.Clear();
            this.OnOperation(ListOp.Clear, default(T));
        }

        protected void OnOperation(ListOp op, T item)
        {
            if (this.ListOperation != null)
            {
                this.ListOperation(this, op, item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new ListEnumerator<T>(this.list.ToArray());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new ListEnumerator<T>(this.list.ToArray());
        }
    }
}
