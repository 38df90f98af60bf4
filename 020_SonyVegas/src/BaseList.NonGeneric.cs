/*
 * Abstract base presenting a non-generic IList over items a subclass supplies through GetCount and
 * GetItem. Count and the indexer getter read through those two, and enumeration is handed to
 * BaseListEnumerator. Add, IndexOf, Insert and Remove throw NotSupportedException unless
 * overridden. Clear, Contains, RemoveAt and the indexer setter are built on those members, so they
 * work only after a subclass overrides them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Sony.Vegas
{
    public abstract class BaseList : IList
    {
        internal BaseList()
        {
        }

        /// <summary>
        /// Subclasses implement these two members; the indexer range-checks an index before GetItem
        /// is called.
        /// </summary>
        internal abstract int GetCount();
        internal abstract object GetItem(int index);

        #region ICollection Members
        public int Count
        {
            get
            {
                return this.GetCount();
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        public void CopyTo(Array array, int index)
        {
            if (null == array)
                throw new ArgumentNullException();
            if (0 > index)
                throw new ArgumentOutOfRangeException();
            if (1 != array.Rank)
                throw new ArgumentException();
            int n = array.Length;
            // An index at or past the array's end is rejected even for an empty list, so copying
            // nothing into a full array still throws.
            if (n <= index)
                throw new ArgumentException();
            // With a 5-element array and index 2 there is room for 3 items; a list of 4 throws
            // here before anything is written.
            if (this.GetCount() > (n - index))
                throw new ArgumentException();
            IEnumerator en = this.GetEnumerator();
            while (en.MoveNext())
            {
                // Stops writing if the enumerator yields more items than the count checked above.
                if (index >= n)
                    break;
                array.SetValue(en.Current, index);
                ++index;
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return new BaseListEnumerator(this);
        }

        #endregion

        #region IList Members

        public virtual bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public object this[int index]
        {
            get
            {
                if (0 > index)
                    throw new ArgumentOutOfRangeException();
                if (index >= this.GetCount())
                    throw new ArgumentOutOfRangeException();
                return this.GetItem(index);
            }
            set
            {
                // Assignment goes to Insert with no range check or replacement here, so it throws
                // unless Insert is overridden.
                this.Insert(index, value);
            }
        }

        public virtual int Add(object item)
        {
            throw new NotSupportedException();
        }

        public virtual void Clear()
        {
            // Removes from the front until Count reaches zero, so an overriding RemoveAt or Remove
            // must shrink Count or this loop never ends.
            while (0 < this.Count)
            {
                this.RemoveAt(0);
            }
        }

        public virtual bool Contains(object item)
        {
            return 0 <= this.IndexOf(item);
        }

        public virtual int IndexOf(object item)
        {
            throw new NotSupportedException();
        }

        public virtual void Insert(int index, object item)
        {
            throw new NotSupportedException();
        }

        public virtual void Remove(object item)
        {
            throw new NotSupportedException();
        }

        public virtual void RemoveAt(int index)
        {
            // The indexer getter range-checks index first; the item then goes to Remove, which
            // must be overridden.
            object item = this[index];
            this.Remove(item);
        }

        #endregion
    }
}
