using System;
using System.Collections;

using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.Kernel
{
/// <summary>
/// Doubly linked list built on a circular sentinel. It caches the last element reached by index, so
/// a forward or backward loop over indices costs one step each time.
/// </summary>
public class LinkedList : IList
{
    // this field is used to implement the fail-fast iterator
    private int m_modificationCount;

    // the common-case of our element is a const 3 references per elment
    private class Element {private object m_payload;
                           private Element m_next;
                           private Element m_prev;
                           public Element(object payload) {m_payload=payload;}
                           public Element Next{get{return m_next;}
                                               set{m_next=value;}}
                           public Element Prev{get{return m_prev;}
                                               set{m_prev=value;}}
                           public object Payload {get{return m_payload;} 
                                                  set{m_payload=value;}}};
    
    private Element m_dummy;

    // the number of non-dummy elements in our list
    private int m_elementCount;

    ////////////////////////////////
    // caching variables

    private int m_lastIndex;
    private Element m_lastIndexElement;

    ////////////////////////////
    // CONSTRUCTORS
    public LinkedList()
    {
        m_dummy = new Element(null);
        m_dummy.Next = m_dummy;
        m_dummy.Prev = m_dummy;
    }

    ////////////////////////////////////
    // implementation methods

    // little helpers to avoid typing
    private Element Head {get{return m_dummy.Next;}}
    private Element Tail {get{return m_dummy.Prev;}}

    private void InsertAfter(Element el, object value)
    {
        Element newEl = new Element(value);
        newEl.Next = el.Next;
        newEl.Prev = el;

        el.Next.Prev = newEl;
        el.Next = newEl;

        // now we have a new element in our list,
        // so we need to update our "peripheral" information
        m_elementCount++;
        m_modificationCount++;
        // Inserting shifts the indices, so the cached position no longer matches its element.
        m_lastIndexElement = null;
    }

    private void RemoveElement(Element el)
    {
        el.Prev.Next = el.Next;
        el.Next.Prev = el.Prev;

        //null out the removed elements pointers so GC can do its thing
        el.Next = null;
        el.Prev = null;

        m_elementCount--;
        m_modificationCount++;
        m_lastIndexElement = null;
    }

    private Element FindElementByPayload(object value, out int index)
    {
        index = 0;
        for(Element el = Head; el != m_dummy; el = el.Next)
        {
            // Null payloads match a null value; otherwise Equals is called on the stored payload,
            // not on the value passed in.
            if( ((null == el.Payload) && (null == value)) ||
                ((null != el.Payload) && el.Payload.Equals(value)) ) {
                return el;
            }
            index++;
        }
        // -1 signals not found to IndexOf and Contains.
        index = -1;
        return null;
    }

    private Element FindElementByIndex(int index)
    {
        if((index < 0)||(index >= m_elementCount)) {
            throw new System.IndexOutOfRangeException();
        }

        // optimize for when someone does a "for" loop from 0 - < count
        // we can do a constant time search if our last set or get index
        // was 1 off from the current index
        Element el = null;
        // Only neighbours of the cached index are reached in one step; any other index falls back
        // to walking from the nearer end.
        if(null != m_lastIndexElement)
        {
            if(m_lastIndex + 1 == index)
            {
                // The bounds check above keeps index+1 below Count, so Next here is never the
                // dummy.
                el = m_lastIndexElement.Next;
            }
            else if(m_lastIndex - 1 == index)
            {
                el = m_lastIndexElement.Prev;
            }
        }

        if(null == el)
        {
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
        }
        // cache our index info for possible linear access
        m_lastIndex = index;
        m_lastIndexElement = el;

        return el;
    }

    private class ListEnumerator : System.Collections.IEnumerator
    {
        LinkedList m_list;
        // this field is used to implement the fail-fast iterator
        int m_modificationCount; 
        Element m_current;

        public ListEnumerator(LinkedList list)
        {
            m_list = list;
            // this field is used to implement the fail-fast iterator
            m_modificationCount = m_list.m_modificationCount; 
            m_current = m_list.m_dummy;
        }

        ///////////////////////////////
        // enumeration methods
        public bool MoveNext()
        {
            CheckForInvalidModification();
            if(null != m_current)
            {
                m_current = m_current.Next;
                if(m_current == m_list.m_dummy)
                {
                    m_current = null;
                }
            }
            return m_current != null;
        }

        public void Reset()
        {
            CheckForInvalidModification();
            m_current = m_list.m_dummy;
        }

        public object Current
        {
            get {  
                if(m_current != m_list.m_dummy && null != m_current)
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
            if(m_modificationCount != m_list.m_modificationCount)
            {
                throw new InvalidOperationException();
            }
        }
    } // end inner class

    ///////////////////////
    // IList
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
            Element el = this.FindElementByIndex(index);
            el.Payload = value;
            // The payload is replaced without any structural change, but the count is still bumped
            // so open enumerators throw.
            m_modificationCount++;
        }
    }

    public void CopyTo(Array array, int index) 
    {
        for(Element el = m_dummy.Next; el != m_dummy; el = el.Next)
        {
            array.SetValue(el.Payload,index++);
        }
    }

    public int Add(object value)
    {
        InsertAfter(this.Tail, value);
        return (m_elementCount - 1);
    }

    public void Clear() 
    {
        m_dummy.Next = m_dummy;
        m_dummy.Prev = m_dummy;
        m_elementCount = 0;
        m_modificationCount++;
        // The cache has to be cleared or it would keep pointing at a detached element.
        m_lastIndexElement = null;
    }

    public bool Contains(object value)
    {
        return IndexOf(value) != -1;
    }

    public int IndexOf(object value)
    {
        int pos = 0;
        // IndexOf scans linearly, so Contains and Remove cost time linear in the count.
        FindElementByPayload(value, out pos);
        return pos;
    }

    public void Insert(int index, object value)
    {
        if(index < 0)
        {
            throw new System.IndexOutOfRangeException();
        }

        Element prev = m_dummy;
        if(index > 0)
        {
            prev = FindElementByIndex(index-1);
        }
        InsertAfter(prev, value);
    }

    public void Remove(object value)
    {
        int ndx = 0;
        Element el = FindElementByPayload(value, out ndx);
        if(null != el) {
            RemoveElement(el);
        } // if -- ignore removes of values not in the list
    }

    public void RemoveAt(int index)
    {
        Element el = this.FindElementByIndex(index);
        RemoveElement(el);
    }
}
} // end namespace Sony.RaldaVo.Kernel
