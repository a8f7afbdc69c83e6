using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using log4net.Core;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;

namespace Dratavo.HelpDesk.Framework.Caching
{
    /// <summary>
    /// Provides a base class for cache providers.
    /// </summary>
    /// <typeparam name="TKey">The type of keys.</typeparam>
    /// <typeparam name="TValue">The type of values.</typeparam>
    public abstract class AbstractCacheProvider<TKey, TValue> : ICacheProvider<TKey, TValue>
    {
        #region Fields

        private readonly TimeSpan _cacheRefreshTimeout;
        private DateTime? _lastRefreshTime;
        private bool _isDisposed;

        #endregion

        #region Root Methods

        /// <summary>
        /// Replenish the cache with the items from the datasource.
        /// </summary>
        protected abstract void PopulateItems();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the log.
        /// </summary>
        protected ILog Log { get; }

        /// <summary>
        /// Gets the sync root. Used to lock on access if multiple threads might access the same cached value.
        /// </summary>
        protected ReaderWriterLockSlim SyncRoot { get; }

        /// <summary>
        /// Gets the cached items.
        /// </summary>
        protected Dictionary<TKey, TValue> CachedItems { get; }

        /// <summary>
        /// Gets or sets a value indicating whether populate method is called.
        /// </summary>
        protected bool PopulateMethodCalled { get; set; }

        #endregion

        /// <summary>
        /// Gets a value indicating whether the cache holds items or has been populated.
        /// </summary>
        public bool IsPopulated
        {
            // Populating may legitimately produce zero items, so the flag lets an empty but loaded
            // cache count as populated.
            get { return CachedItems.Count > 0 || PopulateMethodCalled; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractCacheProvider{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="cacheRefreshTimeout">The cache refresh time out.</param>
        protected AbstractCacheProvider(TimeSpan cacheRefreshTimeout)
        {
            // A zero timeout is rejected because it would make every GetItems call reload from the
            // data source.
            if (cacheRefreshTimeout == default(TimeSpan))
            {
                throw new ArgumentNullException("cacheRefreshTimeout");
            }

            _cacheRefreshTimeout = cacheRefreshTimeout;
            Log = LogManager.GetLogger(GetType().FullName);
            // Recursion is supported because GetItems takes the write lock while already holding
            // the upgradeable read lock on the same thread.
            SyncRoot = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            CachedItems = new Dictionary<TKey, TValue>();
        }

        #region ICacheProvider<TKey,TValue> Members

        /// <inheritdoc />
        public virtual IDictionary<TKey, TValue> GetItems()
        {
            // The upgradeable read lock lets this method escalate to the write lock inside
            // PopulateItemsUnderLock; only one thread can hold it at a time, so two concurrent
            // callers never both repopulate.
            SyncRoot.EnterUpgradeableReadLock();

            try
            {
                // A cache that was never populated is always loaded here, even when it holds items
                // added through HandleDataSourceChanged's subclass handling.
                if (!PopulateMethodCalled || IsCacheOutdated())
                {
                    Log.DebugFormat(
                        "{0} is {1}. Populating cache items now.",
                        GetType().Name,
                        PopulateMethodCalled ? "out of date" : "unpopulated");

                    // This is called inside the try block, so if PopulateItems throws, the
                    // upgradeable lock is still released.
                    PopulateItemsUnderLock();
                }

                // A copy is returned so callers can enumerate it after the lock is released
                // without racing later writes.
                return new Dictionary<TKey, TValue>(CachedItems);
            }
            finally
            {
                SyncRoot.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Checks if the cache refresh timeout passed since the items were last loaded from the database
        /// </summary>
        /// <returns><c>true</c> if cache was not populated from the database during <see cref="_cacheRefreshTimeout"/>.</returns>
        protected virtual bool IsCacheOutdated()
        {
            // With no recorded load time the cache counts as outdated, which forces the first
            // GetItems to populate.
            if (_lastRefreshTime.HasValue)
            {
                // For example, loaded at 10:00:00 with a 5-minute timeout, the cache stays fresh
                // until just after 10:05:00 UTC.
                return (_lastRefreshTime.Value.Add(_cacheRefreshTimeout) < DateTime.UtcNow);
            }

            return true;
        }

        /// <summary>
        /// Populates the items under lock.
        /// </summary>
        protected void PopulateItemsUnderLock()
        {
            Log.TraceBegin();

            SyncRoot.EnterWriteLock();
            try
            {
                // Old entries are cleared first so PopulateItems rebuilds the whole set and items
                // deleted at the source disappear.
                if (CachedItems.Count > 0)
                {
                    CachedItems.Clear();
                }

                PopulateItems();

                PopulateMethodCalled = true;
                // The time is recorded only after PopulateItems returns, so a failed load leaves
                // the cache outdated and it is retried next call.
                _lastRefreshTime = DateTime.UtcNow;
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }

            Log.TraceEnd();
        }


        /// <inheritdoc />
        public bool Remove(TKey key)
        {
            SyncRoot.EnterWriteLock();
            try
            {
                return CachedItems.Remove(key);
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }
        }

        /// <inheritdoc />
        public bool TryGetValue(TKey key, out TValue value)
        {
            SyncRoot.EnterReadLock();
            try
            {
                return CachedItems.TryGetValue(key, out value);
            }
            finally
            {
                SyncRoot.ExitReadLock();
            }
        }

        /// <inheritdoc />
        public void HandleDataSourceChanged(IMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            Log.TraceBegin();

            SyncRoot.EnterWriteLock();
            try
            {
                HandleDataSourceChangedMessage(message);

                // The refresh time is not updated here, so a message-driven change does not
                // postpone the next timed reload.
                PopulateMethodCalled = true;
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Handles the data source changed message.
        /// </summary>
        /// <param name="message">The message.</param>
        protected virtual void HandleDataSourceChangedMessage(IMessage message)
        {
            // By default any change message reloads everything; subclasses can override this to
            // apply only the changed item.
            CachedItems.Clear();
            PopulateItems();
        }

        /// <inheritdoc />
        public virtual void Clear()
        {
            Log.TraceBegin();

            SyncRoot.EnterWriteLock();
            try
            {
                CachedItems.Clear();
                // Resetting the flag makes the next GetItems reload, even though the timeout may
                // not have passed.
                PopulateMethodCalled = false;
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }

            Log.TraceEnd();
        }

        #endregion

        #region IDisposable Members

        ~AbstractCacheProvider()
        {
            Dispose(false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing"><c>true</c>, if the dispose action is triggered by developer. <c>false</c>, when initiated from within the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // The lock is only disposed on an explicit Dispose; in the finalizer it may
                    // already have been collected.
                    SyncRoot?.Dispose();
                }

                _isDisposed = true;
            }
        }

        #endregion
    }
}
