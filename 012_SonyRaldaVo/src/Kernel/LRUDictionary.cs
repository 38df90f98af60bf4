using System;
using System.Collections;

namespace Sony.RaldaVo.Kernel 
{
/// <summary>
/// Wraps a dictionary and keeps its keys in a list ordered from least to most recently used; index
/// 0 is the oldest.
/// </summary>
public class LRUDictionary : IDictionary 
{
	private IDictionary m_dictionary;
	private IList       m_lastUsedLinkedList;

	public LRUDictionary(IDictionary dictionary) 
	{
		m_dictionary = dictionary;
		m_lastUsedLinkedList = new LinkedList();
	}

	public bool IsReadOnly { get { return m_dictionary.IsReadOnly; } }

	public IDictionaryEnumerator GetEnumerator() 
	{
		return m_dictionary.GetEnumerator();
	}

	public object this[object key] {
		get {
			object valueHolder = null;
			if(m_dictionary.Contains(key)) {
				valueHolder = m_dictionary[key];
				// if fetching a key that exists in the dictionary, update the LRU linked list
				m_lastUsedLinkedList.Remove(key);
				m_lastUsedLinkedList.Add(key);
			}
			return valueHolder;
		}
		set {
			// The dictionary is written first, so a throw there leaves the order list unchanged.
			m_dictionary[key] = value;
			m_lastUsedLinkedList.Remove(key);
			m_lastUsedLinkedList.Add(key);
		}
	}

	public void Remove(object key) 
	{
		m_dictionary.Remove(key);
		m_lastUsedLinkedList.Remove(key);
	}

	public bool Contains(object key) 
	{
		return m_dictionary.Contains(key);
	}

	public void Clear() 
	{
		m_dictionary.Clear();
		m_lastUsedLinkedList.Clear();
	}
	public object SyncRoot { get { return m_dictionary.SyncRoot; } }

	/// <summary>
	/// Provides access to the <see cref="ICollection"/> that is storing the 'values'
	/// </summary>
	/// <remarks>
	/// Please take care when using methods of the <see cref="ICollection"/>.
	/// Methods that would update the collection (e.g. <see cref="ICollection.CopyTo"/>)
	/// would <b>NOT</b> update the MRU list.
	/// </remarks>
	public ICollection Values { get { return m_dictionary.Values; } }

	public void Add(object key, object value) 
	{
		m_dictionary.Add(key, value);
		// This key is appended without a check for an existing entry; the dictionary's Add is
		// relied on to throw on duplicates before that.
		m_lastUsedLinkedList.Add(key);
	}

	/// <summary>
	/// Provides access to the <see cref="ICollection"/> that is storing the 'keys'
	/// </summary>
	/// <remarks>
	/// Please take care when using methods of the <see cref="ICollection"/>.
	/// Methods that would update the collection (e.g. <see cref="ICollection.CopyTo"/>)
	/// would <b>NOT</b> update the MRU list.
	/// </remarks>
	public ICollection Keys { get { return m_dictionary.Keys; } }

	public bool IsFixedSize { get { return m_dictionary.IsFixedSize; } }

	public bool IsSynchronized { get { return m_dictionary.IsSynchronized; } }

	public int Count { get { return m_dictionary.Count; } }

	/// <summary>
	/// Does nothing.
	/// </summary>
	/// <remarks>
	/// The implementation of <see cref="ICollection.CopyTo(Array, int)"/> requires insight
	/// into the MRU usage, hence we can't add this (at least not easily).
	/// </remarks>
	public void CopyTo(Array array, int index) 
	{
    }

	System.Collections.IEnumerator IEnumerable.GetEnumerator() 
	{
		return m_dictionary.GetEnumerator();
	}

	/// <summary>
	/// Gets the eldest key in the LRU dictionary.
	/// </summary>
	public object GetOldestKey() 
	{
		object oldestKey = null;
		if(m_lastUsedLinkedList.Count > 0) {
		    // Null both for an empty dictionary and for a key stored as null.
		    oldestKey = m_lastUsedLinkedList[0];
		}
		return oldestKey;
	}

	public DictionaryEntry GetOldestEntry() 
	{
		// Unlike GetOldestKey this throws IndexOutOfRangeException when the dictionary is empty.
		object oldestKey = m_lastUsedLinkedList[0];
		object oldestValue = m_dictionary[oldestKey];
		return new DictionaryEntry(oldestKey, oldestValue);
	}
}
}
