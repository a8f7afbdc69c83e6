/*
 * Hands out increasing numbers per counter id from in-memory state and writes them back to the
 * database lazily. InitializeAsync must run first to load or create a row for each
 * MacrosCounterId; until then GetNextValueAsync returns 0 for every id. Each increment marks its
 * counter dirty. The first increment after a sync queues the id and arms a one-shot timer for 5 s.
 * The timer writes the latest value of each queued dirty counter, then re-arms for 5 s if ids were
 * queued meanwhile, or for one hour otherwise. DisposeAsync stops the timer and runs a final sync.
 */
using Serilog;

using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    public class MacrosCounterSyncStrategy : IAsyncDisposable
    {
        #region Private nested classes
        private class NumCounterContext
        {
            /// <summary>
            /// True while LastUsedValue holds an increment not yet written. Read and written only
            /// under IncrementLocker.
            /// </summary>
            public bool Durty;

            public UInt64 LastUsedValue;

            public SemaphoreSlim UpdateLocker;

            public object IncrementLocker;

            public NumCounterContext(UInt64 lastUsedValue)
            {
                Durty = false;

                LastUsedValue = lastUsedValue;

                UpdateLocker = new SemaphoreSlim(1, 1);
                IncrementLocker = new object();
            }
        }
        #endregion

        #region Private Props
        private Dictionary<MacrosCounterId, NumCounterContext> counters;

        private IMacrosDatabaseService dbService;

        /// <summary>
        /// Guards timerSet, disposed, countersToSync and every Change call on the timer.
        /// </summary>
        private object delayedSyncLocker = new object();

        private const int delayedSyncTimerDelayMs = 5000;

        private const int delayedSyncTimerHeartBeatMs = 3600000; // 1 hour

        private HashSet<MacrosCounterId> countersToSync = new HashSet<MacrosCounterId>();

        private System.Threading.Timer delayedSyncTimer;

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// True while a 5 s sync is pending. It keeps further increments from pushing the due time
        /// back.
        /// </summary>
        private bool timerSet;

        private bool disposed;

        private MacrosCounterTeleHub? teleHub;
        #endregion

        #region Constructors
        public MacrosCounterSyncStrategy(IMacrosDatabaseService dbService, MacrosCounterTeleHub? teleHub)
        {
            counters = new Dictionary<MacrosCounterId, NumCounterContext>();

            this.dbService = dbService;
            // Created with no due time, so the timer stays idle until the first Change.
            delayedSyncTimer = new System.Threading.Timer(DelayedSyncTimerBodyAsync);
            this.teleHub = teleHub;
        }
        #endregion

        #region Public Methods
        public async Task InitializeAsync()
        {
            // Every enum value is requested, so the database service creates rows for any ids not
            // yet stored.
            var expectedIds = Enum.GetValues(typeof(MacrosCounterId)).Cast<MacrosCounterId>();

            var storedCounters = await dbService.LoadOrCreateCounterRangesAsync(expectedIds);

            foreach (var macroCounter in storedCounters)
            {
                var context = new NumCounterContext(macroCounter.LastUsedValue);

                counters[macroCounter.CounterId] = context;
            }
        }

        public async Task<UInt64> GetNextValueAsync(MacrosCounterId id)
        {
            var valueToReturn = 0UL;
            var becameDurty = false;

            // Also the path taken before InitializeAsync has filled the dictionary.
            if (!counters.TryGetValue(id, out var context))
            {
                Log.Error("Unknown counter. Counter id = {MacrosCounterId}", id);
                return valueToReturn;
            }

            try
            {
                IncrementCounter(context, out valueToReturn, out becameDurty);
            }
            finally
            {
                // Queues only on the clean-to-dirty transition, so repeated increments between
                // syncs do not touch the timer lock.
                if (becameDurty)
                {
                    StartDelayedSyncFor(id);
                }
            }

            return valueToReturn;
        }
        #endregion

        #region Delayed database sync
        private void IncrementCounter(NumCounterContext counterContext, out UInt64 incrementedValue, out bool becameDurty)
        {
            lock (counterContext.IncrementLocker)
            {
                // For example, right after a sync Durty is false: the first call reports
                // becameDurty true, and the next call reports false.
                becameDurty = !counterContext.Durty;
                counterContext.Durty = true;
                incrementedValue = ++counterContext.LastUsedValue;
            }
        }

        private void StartDelayedSyncFor(MacrosCounterId id)
        {
            lock (delayedSyncLocker)
            {
                // Once disposed the timer is not re-armed; the id is still recorded in the set.
                if (!timerSet && !disposed)
                {
                    delayedSyncTimer.Change(delayedSyncTimerDelayMs, Timeout.Infinite);
                    timerSet = true;
                }

                countersToSync.Add(id);
            }
        }

        /// <summary>
        /// async void is required by the timer callback signature. The outer catch logs anything
        /// that escapes, so it does not surface as an unhandled exception.
        /// </summary>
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
                    lock (delayedSyncLocker)
                    {
                        int delay;
                        // An empty set gets the one-hour heartbeat and clears timerSet, so the
                        // next increment re-arms at 5 s. A non-empty set, from increments or
                        // retries made during the sync, keeps timerSet and fires again in 5 s.
                        if (countersToSync.Count == 0)
                        {
                            delay = delayedSyncTimerHeartBeatMs;
                            timerSet = false;
                        }
                        else
                        {
                            delay = delayedSyncTimerDelayMs;
                        }
                        delayedSyncTimer.Change(delay, Timeout.Infinite);
                    }
                }
            }
            catch (Exception e)
            {
                teleHub?.AddSyncFailuresEvent();
                Log.Fatal(e, "Unhandled exception inside MacrosCounterSyncStrategy.DelayedSyncTimerBodyAsync");
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Setting disposed under the lock stops StartDelayedSyncFor from re-arming the timer.
            lock (delayedSyncLocker)
            {
                disposed = true;
                timerSet = false;
                delayedSyncTimer.Dispose();
            }

            try
            {
                await SyncAllRequiredCountersAsync();
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Unhandled exception inside MacrosCounterSyncStrategy during disposing");
            }
        }


        private async Task SyncAllRequiredCountersAsync()
        {
            HashSet<MacrosCounterId> localCountersToCounters;

            lock (delayedSyncLocker)
            {
                // Swapping in a new set lets increments made during the database writes queue for
                // the next round instead of being lost.
                localCountersToCounters = countersToSync;
                countersToSync = new HashSet<MacrosCounterId>();
            }

            teleHub?.AddSyncEvent();

            foreach (var counterId in localCountersToCounters)
            {
                if (!counters.TryGetValue(counterId, out var context))
                {
                    Log.Error("Unknown counter. Counter id = {MacrosCounterId}", counterId);
                    return;
                }

                try
                {
                    UInt64? lastUsedValueToLower = null;
                    bool needToSync = false;
                    // The value is taken and Durty cleared under the increment lock. For example,
                    // value 7 is captured; an increment to 8 during the write finds Durty false,
                    // re-queues the id, and 8 is written next round.
                    lock (context.IncrementLocker)
                    {
                        if (context.Durty)
                        {
                            lastUsedValueToLower = context.LastUsedValue;
                            context.Durty = false;
                            needToSync = true;
                        }
                    }

                    if (needToSync && lastUsedValueToLower != null)
                    {
                        await dbService.UpdateLastUsedValue(counterId, lastUsedValueToLower.Value);
                    }
                }
                catch (Exception e)
                {
                    teleHub?.AddSyncFailuresEvent();
                    Log.Error(e, "Faild to sync delayed a counter. Counter id = {MacrosCounterId}", counterId);
                    // Marks the counter dirty again and queues it for a retry.
                    lock (context.IncrementLocker)
                    {
                        context.Durty = true;
                    }
                    // During a timer run timerSet is still true, so this only adds the id, and the
                    // timer's finally block sees a non-empty set and re-arms for 5 s.
                    StartDelayedSyncFor(counterId);
                }
            }
        }
        #endregion
    }
}
