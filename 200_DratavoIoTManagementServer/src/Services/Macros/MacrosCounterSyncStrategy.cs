using System.Reflection;
using Serilog;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    /// <summary>
    /// Manage syncing of a set of counters to a database. Periodically, these values are synced with database value to prevent
    /// device identifiers from overlaping after compact and restart.
    /// </summary>
    public class MacrosCounterSyncStrategy : IAsyncDisposable
    {
        /// <summary>
        /// Counter state: memory value plus a Durty flag meaning it has not yet been written to the
        /// database.
        /// </summary>
        private class NumCounterContext
        {
            public bool Durty;
            public ulong LastUsedValue;

            /// <summary>
            /// A SemaphoreSlim that controls synchronization and updates the database value.
            /// </summary>
            public SemaphoreSlim UpdateLocker;

            /// <summary>
            /// An object that controls synchronization for incrementing LastUsedValue.
            /// </summary>
            public object IncrementLocker;

            /// <summary>
            /// Starts clean because the value comes from the database.
            /// </summary>
            public NumCounterContext(ulong lastUsedValue)
            {
                Durty = false;
                LastUsedValue = lastUsedValue;
                UpdateLocker = new SemaphoreSlim(1, 1);
                IncrementLocker = new object();
            }
        }

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// If a counter increments, then the database value is synced after this delay regardless of new increments.
        /// </summary>
        private const int delayedSyncTimerDelayMs = 5000;

        /// <summary>
        /// If all counters are synced, then this number is used for sync delay heartbeat.
        /// </summary>
        private const int delayedSyncTimerHeartBeatMs = 3600000; // 1 hours

        /// <summary>
        /// A dictionary of counters and their contexts (e.g., last value from database, current value, sync lockers, etc.).
        /// </summary>
        private Dictionary<MacrosCounterId, NumCounterContext> counters;

        private IMacrosDatabaseService dbService;

        /// <summary>
        /// Delayed sync brings periodic sync between a DB and in-memory counter values. Counters that incremented but not
        /// synced are stored in countersToSync. This set serves as a queue of counters with undone syncs.
        /// </summary>
        private HashSet<MacrosCounterId> countersToSync = new HashSet<MacrosCounterId>();

        /// <summary>
        /// Delayed sync synchronization facility.
        /// </summary>
        private object delayedSyncLocker = new object();

        /// <summary>
        /// A timer that runs DelayedSyncTimerBody with the delay specified by delayedSyncTimerDelayMs.
        /// </summary>
        private Timer delayedSyncTimer;

        /// <summary>
        /// Indicates that we have a timer that will sync all counters that incremented before. Subsequent increments do not
        /// need an extra timer because the timer has already been set.
        /// </summary>
        private bool timerSet;

        /// <summary>
        /// Indicates that a strategy has been disposed.
        /// </summary>
        private bool disposed;

        private MacrosCounterTeleHub teleHub = null;

        public MacrosCounterSyncStrategy(IMacrosDatabaseService dbService, MacrosCounterTeleHub teleHub)
        {
            counters = new Dictionary<MacrosCounterId, NumCounterContext>();
            this.dbService = dbService;
            // Created without a due time, so it fires only after StartDelayedSyncFor or the body
            // calls Change.
            delayedSyncTimer = new Timer(DelayedSyncTimerBodyAsync);
            this.teleHub = teleHub;
        }

        /// <summary>
        /// Load counters and last assigned values from the database. Create empty counters if it presents in
        /// MacrosCounterId but missed in the database.
        /// </summary>
        /// <returns>Return task to wait for database loading.</returns>
        public async Task InitializeAsync()
        {
            // Every enum value gets a row, so counters contains all ids after initialization.
            var ids = (MacrosCounterId[])Enum.GetValues(typeof(MacrosCounterId));
            var dbValues = await dbService.LoadOrCreateCounterRangesAsync(ids);
            foreach (var dbValue in dbValues)
            {
                // Counting resumes after the stored value: stored 41 gives 42 as the next value.
                var counter = new NumCounterContext(dbValue.LastUsedValue);
                counters[dbValue.CounterId] = counter;
            }
        }

        /// <summary>
        /// Return a next auto assigned value for a counter with specified id.
        /// </summary>
        /// <returns>Return a value for a counter or 0 in case of error.</returns>
        public async Task<ulong> GetNextValueAsync(MacrosCounterId id)
        {
            ulong com = 0;
            bool becameDurty = false;

            if (!counters.TryGetValue(id, out var counterContext))
            {
                Log.Error("Unknown counter. Counter id = {MacrosCounterId}", id);
                return 0;
            }

            try
            {
                IncrementCounter(counterContext, out com, out becameDurty);
            }
            finally
            {
                // Only the clean-to-dirty transition queues a sync; later increments ride on the
                // pending one.
                if (becameDurty)
                {
                    StartDelayedSyncFor(id);
                }
            }

            return com;
        }

        /// <summary>
        /// Stop background sync timer and syncs all counter values from memory with the database. This is an async version
        /// of IDisposable.
        /// </summary>
        /// <returns>Return task to wait for the database operation.</returns>
        public async ValueTask DisposeAsync()
        {
            // Setting disposed under the lock keeps StartDelayedSyncFor from rearming the disposed
            // timer.
            lock (delayedSyncLocker)
            {
                disposed = true;
                timerSet = false;
                delayedSyncTimer.Dispose();
            }

            try
            {
                // Final flush so values handed out since the last sync are saved before shutdown.
                await SyncAllRequiredCountersAsync();
            }
            catch (Exception exc)
            {
                Log.Fatal(exc, "Unhandled exception inside MacrosCounterSyncStrategy during disposing");
            }
        }

        /// <summary>
        /// Increment counter context and mark it for sync with database.
        /// </summary>
        /// <param name="counterContext">Counter context to increment.</param>
        /// <param name="incrementedValue">Output parameter for a new increment value.</param>
        /// <param name="becameDurty">Return true if a new increment value presents.</param>
        private void IncrementCounter(NumCounterContext counterContext, out ulong incrementedValue, out bool becameDurty)
        {
            // The flag change and increment happen together, so a concurrent sync cannot clear
            // Durty without seeing the new value.
            lock (counterContext.IncrementLocker)
            {
                becameDurty = counterContext.Durty == false;
                counterContext.Durty = true;
                // Never checked for ulong overflow; at MaxValue it wraps to 0.
                incrementedValue = ++counterContext.LastUsedValue;
            }
        }

        /// <summary>
        /// Add counter identifier to a queue counters that must be synced with the database. Start a delayed sync timer that
        /// will sync counters. This should be used together with incrementing a counter.
        /// </summary>
        /// <param name="id">Counter id to sync.</param>
        private void StartDelayedSyncFor(MacrosCounterId id)
        {
            // Start background sync timer if it's not already and put into the queue of a counter that must be synced.
            lock (delayedSyncLocker)
            {
                // One pending timer covers all counters; the id is queued even after disposal so a
                // final sync still sees it.
                if (timerSet == false && !disposed)
                {
                    delayedSyncTimer.Change(delayedSyncTimerDelayMs, Timeout.Infinite);
                    timerSet = true;
                }
                countersToSync.Add(id);
            }
        }

        /// <summary>
        /// A counter sync timer body method.
        /// </summary>
        /// <param name="param">The original parameter of Timer constructor.</param>
        private async void DelayedSyncTimerBodyAsync(object param)
        {
            try
            {
                try
                {
                    await SyncAllRequiredCountersAsync();
                }
                finally
                {
                    // Rescheduling in finally keeps the timer alive even when the sync throws.
                    lock (delayedSyncLocker)
                    {
                        int timeoutForTimer;
                        if (countersToSync.Count == 0)
                        {
                            // If there are no counters to sync, then use timeout for a heartbeat sync.
                            timeoutForTimer = delayedSyncTimerHeartBeatMs;
                            // Clearing timerSet lets the next increment pull the timer back from
                            // the one-hour heartbeat to 5 seconds.
                            timerSet = false;
                        }
                        else
                        {
                            // In the case when a counter has incremented a new counter might appear and
                            // we must be ready for this.
                            timeoutForTimer = delayedSyncTimerDelayMs;
                        }
                        // The timer is disposed after DisposeAsync, and Change then raises
                        // ObjectDisposedException, which the outer catch logs.
                        delayedSyncTimer.Change(timeoutForTimer, Timeout.Infinite);
                    }
                }
            }
            catch (Exception exc)
            {
                teleHub?.AddSyncFailuresEvent();
                Log.Fatal(exc, "Unhandled exception inside MacrosCounterSyncStrategy.DelayedSyncTimerBodyAsync");
            }
        }

        /// <summary>
        /// Synchronize counters in the queue countersToSync with the database.
        /// </summary>
        private async Task SyncAllRequiredCountersAsync()
        {
            HashSet<MacrosCounterId> counterIdsToSync;

            // Swapping the set lets increments keep queueing while database writes are running.
            lock (delayedSyncLocker)
            {
                // Quickly get a list of counter to sync and replace it with a new list.
                counterIdsToSync = countersToSync;
                countersToSync = new HashSet<MacrosCounterId>();
            }

            teleHub?.AddSyncEvent();

            // Counters are written one at a time; a failure requeues only that counter.
            foreach (var counterId in counterIdsToSync)
            {
                if (!counters.TryGetValue(counterId, out var counterContext))
                {
                    Log.Error("Unknown counter. Counter id = {MacrosCounterId}", counterId);
                    // Return skips the rest of the batch, so those ids stay unsynced until they
                    // increment again.
                    return;
                }

                try
                {
                    // The value is captured under the lock so the database write happens outside
                    // it.
                    ulong? lastUsedValueValue = null;
                    bool somethingToSync = false;

                    // Put `counterContext.Durty = false` here because MacrosCounterSyncStrategy.IncrementCounter may
                    // increment counter right now and the next sync is required later.
                    lock (counterContext.IncrementLocker)
                    {
                        if (counterContext.Durty)
                        {
                            lastUsedValueValue = counterContext.LastUsedValue;
                            counterContext.Durty = false;
                            somethingToSync = true;
                        }
                    }

                    if (somethingToSync && lastUsedValueValue != null)
                    {
                        await dbService.UpdateLastUsedValue(counterId, lastUsedValueValue.Value);
                    }
                }
                catch (Exception exc)
                {
                    teleHub?.AddSyncFailuresEvent();
                    Log.Error(exc, "Faild to sync delayed a counter. Counter id = {MacrosCounterId}", counterId);
                    // Mark the counter dirty again and add it to the queue of counters with undone sync.
                    lock (counterContext.IncrementLocker)
                    {
                        counterContext.Durty = true;
                    }
                    StartDelayedSyncFor(counterId);
                }
            }
        }
    }
}
