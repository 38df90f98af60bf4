/*
 * Walks a BaseList by index, starting before the first item. Each item is read through GetItem
 * only when Current asks for it. The position is checked against the list's Count on every call
 * rather than against a snapshot.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Marshal = System.Runtime.InteropServices.Marshal;
using System.Collections;

namespace Sony.Vegas
{
    /// <summary>
    /// BaseListEnumerator serves as an enumerator for any list class that subclasses from BaseList.
    /// </summary>
    public class BaseListEnumerator : IEnumerator
    {
        private int myCurrentIndex;
        private BaseList myList = null;

        internal BaseListEnumerator(BaseList list)
        {
            myList = list;
            myCurrentIndex = -1;
        }

        public object Current
        {
            get
            {
                // Throws before the first MoveNext, when the index is -1, and once MoveNext has
                // returned false.
                if (0 > myCurrentIndex || myList.Count <= myCurrentIndex)
                    throw new System.InvalidOperationException();
                return myList.GetItem(myCurrentIndex);
            }
        }

        public bool MoveNext()
        {
            // The index keeps growing on calls made past the end, so Current keeps throwing until
            // Reset.
            ++myCurrentIndex;

            if (myCurrentIndex < myList.Count)
                return true;

            return false;
        }

        public void Reset()
        {
            myCurrentIndex = -1;
        }
    }
}
