using System;

namespace Sony.RaldaVo
{
    /// <summary>
    /// For preventing handlers to modify the state of controls when the state is actually being set by code,
    /// IDisposable helps prevent the problem of an exception causing a lock to never get unlocked.
    /// </summary>
    public class HandlerLock : IDisposable
    {
        /// <summary>
        /// Locks can be nested; the handler stays locked until every Lock has been matched by a
        /// Dispose.
        /// </summary>
        public bool Locked
        {
            get
            {
                return (0 < myNumLocks);
            }
        }

        /// <summary>
        /// Returns itself so that it can be used as "using (lock.Lock())", which unlocks even when
        /// an exception is thrown.
        /// </summary>
        public HandlerLock Lock()
        {
            myNumLocks++;
            return this;
        }

        public void Dispose()
        {
            // unlock
            myNumLocks--;
        }

        private int myNumLocks;
    }
}
