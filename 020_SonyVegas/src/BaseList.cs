/*
 * Adapts a subclass's two hooks, GetCount and GetItem, into both the generic and non-generic list
 * interfaces. Reads, searches, enumeration and copying are built only from those hooks, so each
 * call asks the subclass again instead of caching. Changes go through BaseAdd, BaseRemove and
 * Insert, which throw NotSupportedException unless a subclass overrides them; Clear and RemoveAt
 * are built on removal. The object-typed overloads return false, -1 or nothing for null or wrongly
 * typed arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections;
namespace Sony.Vegas {
  public abstract class BaseList<T> : IList, ICollection, IList<T>, ICollection<T> {
    protected abstract int GetCount();
    protected abstract T GetItem(int index);
    internal BaseList() {
    }
    /// <summary>
    /// Linear search using item.Equals, so item must not be null; every public caller filters out
    /// null first. Returns the first matching index, or -1 when none matches.
    /// </summary>
    protected virtual int BaseIndex(T item) {
      int count = GetCount();
      for (int x = 0; x < count; x++) {
        T testItem = GetItem(x);
        if (item.Equals(testItem))
          return x;
      }
      return -1;
    }
    protected virtual int BaseAdd(T item) {
      throw new NotSupportedException();
    }
    protected virtual bool BaseRemove(T item) {
      throw new NotSupportedException();
    }
    /// <summary>
    /// Checks follow ICollection.CopyTo: for example, 3 items into a length-5 array fit from index
    /// 2, but from index 3 only 2 slots remain, so it throws.
    /// </summary>
    protected virtual void BaseCopy(Array array, int index) {
      if (null == array)
        throw new ArgumentNullException();
      if (0 > index)
        throw new ArgumentOutOfRangeException();
      if (1 != array.Rank)
        throw new ArgumentException();
      int dstLength = array.Length;
      if (dstLength <= index)
        throw new ArgumentException(); // dest already at end, can't be anything to copy
      int sourceLength = GetCount();
      if (sourceLength > dstLength - index)
        throw new ArgumentException();

      // The space check inside the loop stops writing if enumeration yields more items than the
      // count checked above.
      foreach (T obj in this) {
        if (index >= dstLength)
          break; // run out of space in destination array
        array.SetValue(obj, index);
        index++;
      }
    }
    public virtual bool IsFixedSize {
      get { return false; }
    }
    public virtual bool IsReadOnly {
      get { return false; }
    }
    public int Count {
      get { return GetCount(); }
    }
    public bool IsSynchronized {
      get { return true; }
    }
    public object SyncRoot {
      get { return this; }
    }
    public void CopyTo(Array array, int index) {
      BaseCopy(array, index);
    }
    public void CopyTo(T[] array, int index) {
      BaseCopy(array, index);
    }
    public IEnumerator<T> GetEnumerator() {
      // GetCount is read again on every step, so enumeration follows the count as it stands at
      // each step.
      for (int x = 0; x < GetCount(); x++) {
        yield return GetItem(x);
      }
    }
    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }
    protected virtual void CheckItemRange(int index) {
      if (0 > index)
        throw new ArgumentOutOfRangeException();
      if (GetCount() <= index)
        throw new ArgumentOutOfRangeException();
    }
    public T this[int index] {
      get {
        CheckItemRange(index);
        return GetItem(index);
      }
      // Assignment is routed to Insert, so it throws NotSupportedException unless a subclass
      // overrides Insert.
      set {
        Insert(index, value);
      }
    }
    object IList.this[int index] {
      get {
        return this[index];
      }
      set {
        this[index] = (T)value;
      }
    }
    public int Add(object item) {
      return BaseAdd((T)item);
    }
    public void Add(T item) {
      BaseAdd(item);
    }
    public virtual void Clear() {
      int count = Count;
      // Removes from the last index down, so each removal leaves the indexes still to visit
      // unchanged.
      for (int x = count - 1; 0 <= x; --x) {
        Remove(GetItem(x));
      }
    }
    public bool Contains(object item) {
      if (null == item)
        return false;
      if (false == (item is T))
        return false;
      return (0 <= BaseIndex((T)item));
    }
    public bool Contains(T item) {
      if (null == (object)item)
        return false;
      return 0 <= BaseIndex(item);
    }
    public int IndexOf(object item) {
      if (null == item)
        return -1;
      if (false == (item is T))
        return -1;
      return BaseIndex((T)item);
    }
    public int IndexOf(T item) {
      if (null == (object)item)
        return -1;
      return BaseIndex(item);
    }
    public void Insert(int index, object item) {
      Insert(index, (T)item);
    }
    public virtual void Insert(int index, T item) {
      throw new NotSupportedException();
    }
    public bool Remove(T item) {
      if (null == (object)item)
        return false;
      return BaseRemove(item);
    }
    public void Remove(object item) {
      if (null == item)
        return;
      if (false == (item is T))
        return;
      BaseRemove((T)item);
    }
    /// <summary>
    /// Reads through the indexer so an out-of-range index throws, then removes by value; a null
    /// item is skipped silently.
    /// </summary>
    public void RemoveAt(int index) {
      T item = this[index];
      if (null == (object)item)
        return;
      BaseRemove(item);
    }
  } // class
} // namespace
