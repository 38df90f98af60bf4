namespace Sony.RaldaVo.Tools
{
    using System;
    using System.Collections;

    /// <summary>
    /// Defines a collection enumerator for an empty set.  Useful for testing boundary conditions.
    /// </summary>
    public class EmptyCollectionEnumerator : IEnumerator
    {
        #region IEnumerator Members

        /// <summary>
        /// Reset.
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// Current.
        /// </summary>
        public object Current
        {
            // Current always throws, as IEnumerator requires when no element is current. MoveNext
            // always returns false, so Reset needs no state.
            get { throw new InvalidOperationException("Collection is empty"); }
        }

        /// <summary>
        /// MoveNext.
        /// </summary>
        public bool MoveNext()
        {
            return false;
        }

        #endregion
    }

}
