/*
 * Implements an ordered set on top of any IList. The list keeps element order, and a Hashtable
 * maps each element to its position, so Contains and IndexOf are hash lookups rather than list
 * scans. The mutators reject null and duplicate values before touching the list. After an insert
 * or removal, the dictionary is renumbered from the affected position to the end.
 * DuplicateElementException carries the value that collided.
 */
using System;
using System.Collections;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// Thrown by the set's Add, Insert and indexer setter when the value is already present;
	/// DuplicateElement returns the colliding object.
	/// </summary>
	public class DuplicateElementException : Exception
	{
		private object duplicate;

		public DuplicateElementException(object duplicate)
			: base()
		{
			this.duplicate = duplicate;
		}

		public DuplicateElementException(object duplicate, string msg)
			: base(msg)
		{
			this.duplicate = duplicate;
		}

		#region Properties
		public object DuplicateElement
		{
			get { return this.duplicate; }
		}
		#endregion
	}

	/// <summary>
	/// The wrapped list is stored by reference, so changing it directly, bypassing the decorator,
	/// leaves m_dictionary holding stale indices.
	/// </summary>
	public class OrderedHashSetDecorator : IOrderedSet
	{
		private IList m_list;
		private IDictionary m_dictionary;

		/// <summary>
		/// The Hashtable gets a capacity of at least 16, or the list length when that is larger;
		/// for example, a 40-element list gives capacity 40.
		/// </summary>
		public OrderedHashSetDecorator(IList list)
			: this(list, new Hashtable(Math.Max(list.Count, 16)))
		{ }

		public OrderedHashSetDecorator(IList list, int capacity)
			: this(list, new Hashtable(Math.Max(list.Count, capacity)))
		{ }

		/// <summary>
		/// Hashtable.Add throws if the starting list holds two equal elements or a null, so an
		/// invalid starting list fails at construction.
		/// </summary>
		private OrderedHashSetDecorator(IList list, IDictionary dict)
		{
			this.m_list = list;
			this.m_dictionary = dict;

			int i = 0;
			foreach (object o in this.m_list)
			{
				this.m_dictionary.Add(o, i++);
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return this.m_list.GetEnumerator();
		}

		#endregion

		#region ICollection Members

		public int Count
		{
			get { return this.m_list.Count; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region IList Members

		public bool IsFixedSize
		{
			get { return false; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public object this[int index]
		{
			get { return this.m_list[index]; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Ordered sets cannot contain null elements.");
				}

				// Writing a value back into its own slot passes this check because previousIndex
				// equals index. The old entry is removed before the new one is added, so that case
				// does not collide in the dictionary.
				int previousIndex = this.IndexOf(value);
				if (previousIndex != -1 &&
					previousIndex != index)
				{
					throw new DuplicateElementException(value);
				}

				object o = this.m_list[index];
				this.m_list[index] = value;
				this.m_dictionary.Remove(o);
				this.m_dictionary.Add(value, index);
			}
		}

		public void CopyTo(Array array, int index)
		{
			this.m_list.CopyTo(array, index);
		}

		public int Add(object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("Ordered sets cannot contain null elements.");
			}

			if (this.Contains(value))
			{
				throw new DuplicateElementException(value);
			}

			// The position returned by the list's Add is reused as the dictionary index.
			int index = this.m_list.Add(value);
			this.m_dictionary.Add(value, index);
			return index;
		}

		public void Clear()
		{
			this.m_list.Clear();
			this.m_dictionary.Clear();
		}

		public bool Contains(object value)
		{
			return this.m_dictionary.Contains(value);
		}

		public int IndexOf(object value)
		{
			// Hashtable returns null for an absent key, which is reported as -1.
			object index = this.m_dictionary[value];
			if (index == null)
			{
				return -1;
			}

			return (int)index;
		}

		public void Insert(int index, object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("Ordered sets cannot contain null elements.");
			}

			if (this.Contains(value))
			{
				throw new DuplicateElementException(value);
			}

			this.m_list.Insert(index, value);
			// Insertion shifts every later element up by one, so indices are rewritten from index
			// onward. For example, inserting x at 2 into [a,b,c] stores x=2 and c=3.
			this.RebuildDictionary(index);
		}

		public void Remove(object value)
		{
			this.m_list.Remove(value);
			// A value that is not present yields null here, so no renumbering happens.
			object index = this.m_dictionary[value];
			if (index != null)
			{
				this.m_dictionary.Remove(value);
				this.RebuildDictionary((int)index);
			}
		}

		public void RemoveAt(int index)
		{
			object o = this.m_list[index];
			this.m_list.RemoveAt(index);
			this.m_dictionary.Remove(o);
			this.RebuildDictionary(index);
		}
		#endregion

		/// <summary>
		/// Overwrites the stored index of each element from startingIndex to the end; earlier
		/// positions are not affected by the insert or removal that triggered the call.
		/// </summary>
		private void RebuildDictionary(int startingIndex)
		{
			for (int i = startingIndex; i < this.m_list.Count; ++i)
			{
				this.m_dictionary[this.m_list[i]] = i;
			}
		}
	}
}
