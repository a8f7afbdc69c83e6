using System;
using System.Threading;

namespace Dratavo.Utilities
{
    /// <summary>
    /// Represents an <see cref="IDisposable"/> object that Locks an object.
    /// </summary>
    /// <typeparam name="TSyncLock">The type of the sync lock.</typeparam>
    public sealed class LockHolder<TSyncLock> : ILockHolder where TSyncLock : class
    {
        /// <summary>
        /// Guards only the swap of _syncLock, never the target object, so Dispose cannot deadlock
        /// against the holder's own lock.
        /// </summary>
        private readonly object _internalLock = new object();
        private object _syncLock;

        internal LockHolder(TSyncLock syncLock)
        {
            if (syncLock == null)
                throw new ArgumentNullException(nameof(syncLock));

            // ------------------------------------------------------------
            // The lock should not be initialized before the Monitor.
            // This is atomic and does not need any locking.
            // ------------------------------------------------------------
            _syncLock = syncLock;

            // The monitor is entered on the constructing thread and Monitor.Exit requires that
            // same thread, so dispose there.
            Monitor.Enter(_syncLock);
        }

        /// <summary>
        /// Releases the lock.
        /// </summary>
        public void Dispose()
        {
            object lockToRelease;
            // Clearing _syncLock under the internal lock lets only one Dispose see it non-null; a
            // second call throws.
            lock (_internalLock)
            {
                lockToRelease = _syncLock;

                if (lockToRelease == null)
                    throw new InvalidOperationException("The lock has already been released.");

                _syncLock = null;
            }

            // Exit happens outside the internal lock so releasing the target never runs while
            // _internalLock is held.
            Monitor.Exit(lockToRelease);
        }

        void ILockHolder.Release()
        {
            Dispose();
        }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    public static class LockHolder
    {
        public static LockHolder<TSyncLock> Create<TSyncLock>(TSyncLock syncLock) where TSyncLock : class
        {
            return new LockHolder<TSyncLock>(syncLock);
        }
    }

}
