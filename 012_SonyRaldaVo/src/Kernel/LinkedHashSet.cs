using System;
using System.Collections;

using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.Kernel {
/// <summary>
/// Insertion-ordered set with index access: the list fixes the order and every element holds its
/// own index, while the dictionary maps each payload to its list element, so Contains and IndexOf
/// are lookups instead of scans. Nulls and duplicate payloads are rejected.
/// </summary>
public class LinkedHashSet : IOrderedSet 
{
    // this field is used to implement the fail-fast iterator
    private int m_modificationCount;

    // the common-case of our element is a const 3 references per elment
    private class Element {private object m_payload;
                           private Element m_next;
                           private Element m_prev;
                           private int m_index = -1;
                           public Element(object payload) {m_payload=payload;}
                           public int Index   {get{return m_index;}
                                               set{m_index=value;}}
                           public Element Next{get{return m_next;}
                                               set{m_next=value;}}
                           public Element Prev{get{return m_prev;}
                                               set{m_prev=value;}}
                           public object Payload{get{return m_payload;}
                                                 set{m_payload=value;}}};
    
    /// <summary>
    /// Sentinel of a circular list: an empty set has the dummy pointing at itself, so insert and
    /// remove never need a null check at either end.
    /// </summary>
    private Element m_dummy;

    // the number of non-dummy elements in our list
    private int m_elementCount;

    // this is the actual object that stores our payload-element pairs
    IDictionary m_dict;

    ////////////////////////////
    // CONSTRUCTORS
    
    public LinkedHashSet() : this(new Hashtable()) {}

    public LinkedHashSet(int capacity) : this(new Hashtable(capacity)) {}

    public LinkedHashSet(int capacity, float loadFactor) : 
		this(new Hashtable(capacity, loadFactor)) {}

	private LinkedHashSet(IDictionary dict)
    {
        // The dummy's index of -1 lets InsertAfter(m_dummy, x) give the first real element index
        // 0.
        m_dummy = new Element(null);
        // to make things easier later, we set the dummy's index to be -1
        // according to the fancy internal index scheme I've chosen
        m_dummy.Index = -1;
        m_dummy.Next  = m_dummy;
        m_dummy.Prev  = m_dummy;

		m_dict = dict;
    }
    ////////////////////////////////////
    // implementation methods

    // little helpers to avoid typing
    private Element Head {get{return m_dummy.Next;}}
    private Element Tail {get{return m_dummy.Prev;}}

    /// <summary>
    /// Links a new element after el, registers it in the dictionary and renumbers from the new
    /// element to the end, so an insert costs time linear in the elements after it.
    /// </summary>
    private void InsertAfter(Element el, object value)
    {
        Element newEl = new Element(value);
        newEl.Next = el.Next;
        newEl.Prev = el;
        // must do this before next two lines!
        newEl.Index = el.Index + 1;

        // Both neighbours are relinked only after newEl holds its own links, so the ring is never
        // broken between steps.
        el.Next.Prev = newEl;
        el.Next = newEl;

        // now we have a new element in our list,
        // so we need to update our "peripheral" information
		m_dict.Add(value, newEl);
        m_elementCount++;
        m_modificationCount++;
        RenumberRemainingElements(newEl);
    }

    /// <summary>
    /// Unlinks el, drops its dictionary entry and renumbers from its old predecessor. If that
    /// predecessor is the dummy, the dummy is given -1 again and the walk starts over at 0.
    /// </summary>
    private void RemoveElement(Element el)
    {
        el.Prev.Next = el.Next;
        el.Next.Prev = el.Prev;

		m_dict.Remove(el.Payload);
        m_elementCount--;
        m_modificationCount++;
        // renumber the elments after ours
        RenumberRemainingElements(el.Prev);

        // The links are cleared only after renumbering, since RenumberRemainingElements reads
        // el.Prev before this point.
        el.Next = null;
        el.Prev = null;
    }

    // we must renumber the remaing elements of our list in case there is
    // an insert/remove applied to an element other than the last index
    private void RenumberRemainingElements(Element el)
    {
        // Walks from el to the dummy, giving each element one more than the one before. Example:
        // after inserting at index 2 of 5 elements, indices 2..5 are rewritten.
        int cntr = el.Index;
        do
        {
            el.Index = cntr++;
            el = el.Next;
        }
        while(el != m_dummy);
    }

    /// <summary>
    /// Walks from whichever end is nearer, so it takes at most Count/2 steps. Example: Count 10,
    /// index 7 starts at the tail and steps back twice.
    /// </summary>
    private Element FindElementByIndex(int index)
    {
        if((index < 0)||(index >= m_elementCount)) {
            throw new System.IndexOutOfRangeException();
        }

        Element el = null;

        // is it closer to start from front or back?
        if(index < (m_elementCount/2))
        {
            el = this.Head;
            // this element has the desired index
            for(int i = 0; i < index; i++)
            {
                el = el.Next;
            }
        }
        else
        {
            el = this.Tail;
            for(int i = (m_elementCount - 1); i > index; i--)
            {
                el = el.Prev;
            }
        }

        return el;
    }

    /// <summary>
    /// Fail-fast enumerator: any change made through the set after it is created makes MoveNext and
    /// Reset throw InvalidOperationException.
    /// </summary>
    private class ListEnumerator : System.Collections.IEnumerator
    {
        LinkedHashSet m_set;
        // this field is used to implement the fail-fast iterator
        int m_modificationCount; 
        Element m_current;

        public ListEnumerator(LinkedHashSet set)
        {
            m_set = set;
            // this field is used to implement the fail-fast iterator
            m_modificationCount = m_set.m_modificationCount; 
            m_current = m_set.m_dummy;
        }

        ///////////////////////////////
        // enumeration methods
        public bool MoveNext()
        {
            CheckForInvalidModification();
            if(null != m_current)
            {
                m_current = m_current.Next;
                if(m_current == m_set.m_dummy)
                {
                    // Once the dummy comes round again, m_current stays null, so every later
                    // MoveNext returns false until Reset.
                    m_current = null;
                }
            }
            return m_current != null;
        }

        public void Reset()
        {
            CheckForInvalidModification();
            m_current = m_set.m_dummy;
        }

        public object Current
        {
            get {  
                if(m_current != m_set.m_dummy && null != m_current)
                {
                    return m_current.Payload;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        } // end public object Current

        ///////////////////////////////////
        // implementation
        private void CheckForInvalidModification()
        {
            if(m_modificationCount != m_set.m_modificationCount)
            {
                throw new InvalidOperationException();
            }
        }
    } // end inner class

    ///////////////////////
    // overridden from ICollection

    public System.Collections.IEnumerator GetEnumerator() 
    {
        return new ListEnumerator(this);
    }

    public int Count {get{return m_elementCount;}}
    public bool IsSynchronized {get{return false;}}
    public object SyncRoot     {get{return this;}}

    ///////////////////////
    // overridden from IList

    public bool IsFixedSize {get{return false;}}
    public bool IsReadOnly {get{return false;}}

    public object this[int index] 
    {
        // we try to use the get() before the set()
        // to avoid unnecessary data change produce on
        // exceptions.  Even an exception is considered
        // a data change...
        get
        {
            Element el = this.FindElementByIndex(index);
            return el.Payload;
        }

        set 
        {
			// The null check and the index lookup happen before anything changes, so a throw
			// leaves the set untouched.
			if(null == value) {
				throw new ArgumentNullException("Ordered sets cannot contain null objects.");
			}
            Element el = this.FindElementByIndex(index);
			// be mindful of things that could toss an exception
			// before you corrupt the list

			Element existingElement = (Element)m_dict[value];
			// Setting an element to the value it already holds is allowed; any other element
			// already holding the value makes the set throw.
			if((null != existingElement) && (!object.ReferenceEquals(el, existingElement))) {
				throw new DuplicateElementException(value,"Value is already in the set at index " + existingElement.Index);
			}
			// this block stops the dict from storing both old and new payloads
			// as valid keys
			m_dict.Remove(el.Payload);
			el.Payload = value;
			m_dict.Add(el.Payload, el);
			// n.b. the dictionary's values are the elements of our linked list
            m_modificationCount++;
        }
    }

    /// <summary>
    /// The array's bounds are not checked beforehand, so a short array throws partway through with
    /// a partial copy.
    /// </summary>
    public void CopyTo(Array array, int index) 
    {
        for(Element el = m_dummy.Next; el != m_dummy; el = el.Next)
        {
            array.SetValue(el.Payload,index++);
        }
    }

    public int Add(object value)
    {
		if(null == value) {
			throw new ArgumentNullException("Ordered sets cannot contain null objects.");
		}
		Element existingElement = (Element)m_dict[value];
		if(null != existingElement) {
			throw new DuplicateElementException(value);
		}
        // The returned index is the one the new element takes, since it is appended at the tail.
        InsertAfter(this.Tail, value);
        return (m_elementCount - 1);
    }

    public void Clear() 
    {
        // Unlinking the dummy detaches the whole ring at once; the old elements keep their links
        // to one another.
        m_dummy.Next = m_dummy;
        m_dummy.Prev = m_dummy;
        m_elementCount = 0;
		m_dict.Clear();
        m_modificationCount++;
    }

    public bool Contains(object value)
    {
		if(null == value) {
			throw new ArgumentNullException("Ordered sets cannot contain null objects.");
		}
		// Hashtable gives null for a missing key, so null means the value is absent.
		return null != m_dict[value];
    }

    public int IndexOf(object value)
    {
		if(null == value) {
			throw new ArgumentNullException("Ordered sets cannot contain null objects.");
		}
		Element el = (Element)m_dict[value];
		if(null != el) {
			return el.Index;
		}
		return -1;
    }

    public void Insert(int index, object value)
    {
		if(null == value) {
			throw new ArgumentNullException("Ordered sets cannot contain null objects.");
		}
		if(index < 0) {
			throw new System.IndexOutOfRangeException();
		}
		Element existingElement = (Element)m_dict[value];
		if(null != existingElement) {
			throw new DuplicateElementException(value, "Value is already in the set at index " + existingElement.Index);
		}

        Element prev = m_dummy;
        // Index 0 inserts after the dummy. An index equal to Count goes through
        // FindElementByIndex(Count-1) and appends; anything larger throws.
        if(index > 0)
        {
            prev = FindElementByIndex(index-1);
        }
        InsertAfter(prev, value);
    }

    public void Remove(object value)
    {
        if(null == value) {
			throw new ArgumentNullException("Ordered sets cannot contain null objects.");
		}
		Element el = (Element)m_dict[value];

		// Removing an absent value does nothing.
		if(null != el) {
            RemoveElement(el);
		}
    }

    public void RemoveAt(int index)
    {
        Element el = this.FindElementByIndex(index);
        RemoveElement(el);
    }
}
}// end namespace Sony.RaldaVo.Kernel
