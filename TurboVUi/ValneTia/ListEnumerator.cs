/*
 * Walks a fixed array from first to last element; the index starts at -1, so the first MoveNext
 * lands on element 0.
 */
using System.Collections;
using System.Collections.Generic;

namespace ValneTia
{
    internal class ListEnumerator<T> : IEnumerator<T> 
    {
        private T[] ary;
        private int index;

        public ListEnumerator(T[] ary)
        {
            this.index = -1;
            this.ary = ary;
        }

        public T Current
        {
            get { return this.ary[index]; }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return this.ary[index]; }
        }

        public bool MoveNext()
        {
            this.index++;
            // Returns false once the index passes the last element; reading Current before the
            // first MoveNext or after the end indexes out of range and throws.
            return this.index < this.ary.Length;
        }

        public void Reset()
        {
            this.index = -1;
        }

        public void Dispose()
        {
        }
    }
}
