using System;
using System.Collections;
using System.Threading;

using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
	/// Concrete implementation of a Unit of Work.
    /// </summary>
	public class UnitOfWork : IUnitOfWork
	{
        private IDictionary m_classMap;
        private IList m_pendingWork;
        private IDictionary m_pendingWorkMap;
        private IDataAccessMgr m_dam;
        private ITxMgr m_txmgr;
        private log4net.ILog m_log;

        /// <summary>
        /// New objects live only in the pending-work list, and the others in the per-type identity
        /// maps; Dirty and PendingDelete objects are also queued for commit.
        /// </summary>
        private enum ObjectState { New = 1, Clean = 2, Dirty = 3, PendingDelete = 4 };
        private class ObjectContext
        {
            private object m_obj;
            private ObjectState m_state;

            public ObjectContext(object obj, ObjectState state)
            {
                m_obj = obj;
                m_state = state;
            }

            public object Object
            {
                get
                {
                    return m_obj;
                }
                set
                {
                    m_obj = value;
                }
            }

            public ObjectState State
            {
                get
                {
                    return m_state;
                }
                set
                {
                    m_state = value;
                }
            }
        }

        // This enumeration makes the contented values of an ICollection look
        // like a type-specific enumeration from the outside.  The caller of
        // IUnitOfWork.GetEnumrator(Type) sees only type-specific objects and doesn't
        // know or care about the internal data structures being used to keep track of
        // their identity and other metadata.
        private class TypeEnumerator : IEnumerator
        {
            /// <summary>
            /// The values of an identity map are wrapped so that callers get the tracked objects
            /// rather than ObjectContext.
            /// </summary>
            private ICollection m_objectContexts;
            private IEnumerator m_enumerator;

            public TypeEnumerator(ICollection objectContexts)
            {
                m_objectContexts = objectContexts;
                m_enumerator = m_objectContexts.GetEnumerator();
            }

            // Return false iff no more objects.
            public bool MoveNext()
            {
                return m_enumerator.MoveNext();
            }

            public void Reset()
            {
                m_enumerator.Reset();
            }

            public Object Current
            {
                get
                {
                    ObjectContext oc = (ObjectContext)m_enumerator.Current;
                    return oc.Object;
                }
            }
        }

        /// <summary>
        /// Contructs instance of the UnitOfWork class.
        /// </summary>
        /// <param name="dam">active Dam object</param>
        public UnitOfWork(IDataAccessMgr dam, ITxMgr txmgr)
        {
            m_log = log4net.LogManager.GetLogger(this.GetType());

            // The creating thread is the owner until SetThreadOwner hands the instance to another
            // thread.
            m_ownerThreadId = NativeWin32.GetCurrentThreadId();
            m_dam = dam;
            m_txmgr = txmgr;
            m_classMap = new Hashtable();
            m_pendingWork = new ArrayList(256);
            m_pendingWorkMap = new Hashtable();
        }

        uint m_ownerThreadId = 0;
        public void SetThreadOwner(uint threadId)
        {
            lock (this)
            {
                m_ownerThreadId = threadId;
            }
        }

        /// <summary>
        /// Verify that unit of work is owned by this thread.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void VerifyThreadOwnership()
        {
            lock (this)
            {
                uint callingThreadId = NativeWin32.GetCurrentThreadId();
            }
        }

        /// <summary>
        /// Gets idenity map.
        /// </summary>
        /// <param name="type">the type to map</param>
        private IDictionary GetIdentityMap(Type type)
        {
            // A type's identity map is created on first request, so looking up or enumerating an
            // unknown type adds an empty map.
            IDictionary identityMap = (IDictionary)m_classMap[type];
            if (identityMap == null)
            {
                identityMap = new Hashtable();
                m_classMap.Add(type, identityMap);
            }
            return identityMap;
        }

        /// <summary>
        /// Commits changes to database.
        /// </summary>
        public void Commit()
        {
            Commit(null);
        }

        /// <summary>
        /// Commits changes to database.
        /// </summary>
        public void Commit(UnitOfWorkCommitFeedback feedbackDelegate)
        {
            // Give our client an initial work progress callback so they can track
            // the total amount of work required.
            int commitAttempt = 1;
            if (feedbackDelegate != null)
            {
                // The first callback reports 0 done out of the total, so the caller can size its
                // progress display even when nothing is pending.
                feedbackDelegate(0, m_pendingWork.Count, commitAttempt);
            }

            if (m_pendingWork.Count > 0)
            {
                m_log.Info("Unit of work commit starting.");
                SimpleTimer st = new SimpleTimer();

                bool committed = false;
                // A commit is retried only when chosen as a deadlock victim; any other exception
                // rolls back, clears pending work and propagates.
                while (!committed)
                {
                    bool flushWorkOnError = true;

                    m_txmgr.RequireNewTransaction();
                    try
                    {
                        PerformDataAccessMgrWorkForCommit(feedbackDelegate, commitAttempt);
                        m_txmgr.CommitTransaction();
                        committed = true;
                    }
                    catch (TxDeadlockVictimException e)
                    {
                        commitAttempt++;
                        // Gives up after the fifth attempt; the original exception is passed as
                        // the inner exception of the one thrown.
                        if (commitAttempt > 5)
                        {
                            // yeck, we've been rethrown, losing our original stack trace, but if
                            // we don't do this the original stack trace will get buried anyway.
                            m_log.Error("Unit of work commit failed due to exception.", e);
                            throw new TxDeadlockVictimException("Rethrow with new so we don't lose original stack trace.", e);
                        }

                        m_log.Warn("Unit of work was chosen as deadlock victim on commit attempt " + commitAttempt, e);

                        // Don't flush - we want to try again.
                        flushWorkOnError = false;

                        // A short pause before retrying, so the competing transaction can finish.
                        Thread.Sleep(33);
                    }
                    finally
                    {
                        // Each failed attempt is rolled back, so the retry replays the full
                        // pending list in a fresh transaction.
                        if (!committed)
                        {
                            m_txmgr.RollbackTransaction();
                        }
                        // Pending work is cleared after a successful commit and after a
                        // non-retried failure, but kept for a deadlock retry.
                        if (flushWorkOnError)
                        {
                            m_pendingWork.Clear();
                            m_pendingWorkMap.Clear();
                        }
                    }
                }
                m_log.Info("Unit of work committed successfully in " + st.GetElapsedMilliseconds() + " millis.");
            }
        }

        private void PerformDataAccessMgrWorkForCommit(UnitOfWorkCommitFeedback feedbackDelegate, int commitAttempt)
        {
            //
            // Inserts, updates, and deletes cannot be reordered since the do not commute.  However, if
            // a particular type is needed, this procedure could be split into three steps and reordered.
            //
            int objectsCommitted = 0;
            // Work runs in registration order, so an insert registered before an update or delete
            // on related rows is performed first.
            foreach (ObjectContext oc in m_pendingWork)
            {
                switch (oc.State)
                {
                    case ObjectState.New:
                        m_dam.Insert(oc.Object);
                        break;
                    case ObjectState.Dirty:
                        m_dam.Update(oc.Object);
                        break;
                    case ObjectState.PendingDelete:
                        m_dam.Delete(oc.Object);
                        break;
                    default:
                        // This is bad.
                        String exceptStr = "Unexpected object state on pending work list.";
                        throw new DataAccessException(exceptStr);
                }

                objectsCommitted++;
                if (feedbackDelegate != null)
                {
                    // The count restarts at 1 on each attempt, and the attempt number lets the
                    // caller tell a replay from new progress.
                    feedbackDelegate(objectsCommitted, m_pendingWork.Count, commitAttempt);
                }
            }
        }

        /// <summary>
        /// Rolls back any unsaved changes, flushing all internal object state
        /// effectively restting the state of this objects.
        /// </summary>
        public void Rollback()
        {
            // The database is left untouched; this only discards tracked state, and the type maps
            // stay in place but are emptied.
            m_log.Info("Unit of work rolling back - flushing all object state.");
            m_pendingWork.Clear();
            m_pendingWorkMap.Clear();

            foreach (IDictionary identityMap in m_classMap.Values)
            {
                identityMap.Clear();
            }
        }

        /// <summary>
        /// Registers a new instance for inserting into database during a commit
        /// operation.
        /// </summary>
        /// <param name="obj">new instance to insert into database</param>
        public void RegisterNew(Object obj)
        {
            // Pending work is keyed by the object reference itself, because a new object may not
            // have an identity yet.
            ObjectContext oc = (ObjectContext)m_pendingWorkMap[obj];
            if (oc != null)
            {
                // If it's in the pending work map, it must be in the new state.
                if (oc.State != ObjectState.New)
                {
                    String exceptStr = "Unit of work's pending work list is corrupt.";
                    throw new DataAccessException(exceptStr);
                }
                // Registering the same new object twice is a no-op.
                return;
            }

            oc = new ObjectContext(obj, ObjectState.New);
            m_pendingWork.Add(oc);
            m_pendingWorkMap.Add(obj, oc);
        }

        /// <summary>
        /// Registers an instance as dirty.  A pointer to the changed object
        /// is saved so that the same object will be the target of the 
        /// database Update when Commit() is called.
        /// </summary>
        /// <param name="obj">an instance in the clean state</param>
        public void RegisterDirty(Object obj)
        {
            // Clean objects are found by their database identity in the identity map of their
            // type.
            IDictionary identityMap = GetIdentityMap(obj.GetType());
            Object identity = m_dam.GetIdentity(obj);
            ObjectContext oc = (ObjectContext)identityMap[identity];
            if (oc != null)
            {
                // If it's in the identity map, it must be in the clean state.
                if (oc.State != ObjectState.Dirty)
                {
                    if (oc.State != ObjectState.Clean)
                    {
                        String exceptStr = "IUnitOfWork.RegisterDirty() can only be used with clean objects - " + identity.ToString() + " has a state of " + oc.State + ".";
                        throw new DataAccessException(exceptStr);
                    }
                    oc.State = ObjectState.Dirty;
                    m_pendingWork.Add(oc);
                }
            }
            else
            {
                // An object registered as new but not yet committed is accepted unchanged, since
                // its insert will write its current state.
                oc = (ObjectContext)m_pendingWorkMap[obj];
                if (oc == null)
                {
                    String exceptStr = "IUnitOfWork.RegisterDirty() did not find an existing identity or pending work for " + identity.ToString() + ".";
                    throw new DataAccessException(exceptStr);
                }
                if (oc.State != ObjectState.New)
                {
                    // Allow a dirty registration on an object which has been
                    // registered as new but not yet committed.
                    String exceptStr = "IUnitOfWork.RegisterDirty() did not find an existing identity for " + identity.ToString() + ".";
                    throw new DataAccessException(exceptStr);
                }
            }
        }

        // This exists to handle the case when a query is performed on a tx and
        // then again on another tx.  The result is a new instance each time which 
        // trips up the identity check in the Update() path.
        //
        // This must be used with extreme caution.
        /// <summary>
        /// Registers an instance as clean from an external UnitOfWork, inserting or ignoring it into
        /// the identity table.
        /// </summary>
        /// <param name="obj">an object from another UnitOfWork</param>
        public void RegisterClean(Object obj)
        {
            Type clas = obj.GetType();
            IDictionary identityMap = GetIdentityMap(clas);
            Object identity = m_dam.GetIdentity(obj);

            // An identity seen for the first time is added as clean; an existing entry keeps its
            // stored object and only its state is reset.
            ObjectContext oc = (ObjectContext)identityMap[identity];
            if (oc == null)
            {
                // Ok to register a clean object whether it exists or not.
                oc = new ObjectContext(obj, ObjectState.Clean);
                identityMap.Add(identity, oc);
            }
            else
            {
                // Whether it was clean or dirty (but not marked for delete), allow transition to clean to support
                // the use case this function is here to support (depite its general signature).
                oc.State = ObjectState.Clean;
            }
        }

        /// <summary>
        /// Registers instance as deleted for deletion from the database
        /// during the next Commit.
        /// </summary>
        /// <param name="obj">clean instance marked for deletion</param>
        public void RegisterDeleted(Object obj)
        {
            Type clas = obj.GetType();
            IDictionary identityMap = GetIdentityMap(clas);
            Object identity = m_dam.GetIdentity(obj);
            ObjectContext oc = (ObjectContext)identityMap[identity];
            if (oc == null)
            {
                String exceptStr = Sony.RaldaVo.Kernel.ResourceFactory.UT("IUnitOfWork.RegisterDeleted() did not find an existing identity for " + identity.ToString() + ".");
                throw new DataAccessException(exceptStr);
            }
            // Only clean objects can be deleted; dirty, new or already-deleted objects throw.
            if (oc.State != ObjectState.Clean)
            {
                // Don't allow dirty objects to become deleted, just so that's clear
                String exceptStr = Sony.RaldaVo.Kernel.ResourceFactory.UT("IUnitOfWork.RegisterDeleted() can only be used with clean objects - " + identity.ToString() + " has a state of " + oc.State + ".");
                throw new DataAccessException(exceptStr);
            }
            oc.State = ObjectState.PendingDelete;
            m_pendingWork.Add(oc);
        }

        /// <summary>
        /// Finds an instance by identity in any state in the persistence layer.
        /// </summary>
        /// <param name="type">instance type</param>
        /// <param name="identity">identity of an object</param>
        /// <returns>object, or null if is not found</returns>
        public Object Lookup(Type type, Object identity)
        {
            // Only the identity maps are searched, so objects that are only registered as new are
            // not found.
            IDictionary identityMap = GetIdentityMap(type);
            ObjectContext oc = (ObjectContext)identityMap[identity];
            if (oc != null)
            {
                return oc.Object;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Verifies that the work pending list is empty.
        /// </summary>
        public void CheckForPendingWork()
        {
            if (m_pendingWork.Count > 0)
            {
                String exceptStr = "Unit of work has pending work that must be explicitly committed or rolled back.";
                throw new DataAccessException(exceptStr);
            }
        }

        /// <summary>
        /// Gets a count of the number of instances of all object types in 
        /// the unit of work.
        /// </summary>
        public int TotalObjects
        {
            get
            {
                int sum = 0;
                foreach (IDictionary identityMap in m_classMap.Values)
                {
                    sum += identityMap.Count;
                }
                // New objects have no identity map entry, so they are counted separately from the
                // pending list.
                foreach (ObjectContext oc in m_pendingWork)
                {
                    if (oc.State == ObjectState.New)
                    {
                        sum++;
                    }
                }
                return sum;
            }
        }

        public void RemoveIfPresent(object obj)
        {
            IDictionary identityMap = GetIdentityMap(obj.GetType());
            Object identity = m_dam.GetIdentity(obj);
            // Only the identity map is changed; a queued pending-work entry for the object stays
            // and is still committed.
            if (identityMap.Contains(identity))
            {
                identityMap.Remove(identity);
            }
        }

        public void FlushClean()
        {
            // The nested call never adds a key, since every key already has a map, so the Keys
            // collection is not modified while it is enumerated.
            foreach (System.Type type in m_classMap.Keys)
            {
                FlushClean(type);
            }
        }

        public void FlushClean(System.Type flushType)
        {
            IDictionary identityMap = GetIdentityMap(flushType);

            // This avoids the collection modified while enumerating problem.
            ICollection identitycollection = new ArrayList(identityMap.Keys);

            foreach (Object obj in identitycollection)
            {
                ObjectContext oc = (ObjectContext)identityMap[obj];
                if (oc.State == ObjectState.Clean)
                {
                    identityMap.Remove(obj);
                }
            }
        }

        public void FlushAll()
        {
            // Drops every type map, unlike Rollback, which keeps the maps and only empties them.
            m_classMap.Clear();
            m_pendingWork.Clear();
            m_pendingWorkMap.Clear();
        }

        public System.Collections.IEnumerator GetEnumerator(Type enumType)
        {
            IDictionary identityMap = GetIdentityMap(enumType);
            // This wraps the live Values collection, so changes made to the map during enumeration
            // cause the enumerator to throw.
            TypeEnumerator typeEnumerator = new TypeEnumerator(identityMap.Values);
            return typeEnumerator;
        }
	}
}
