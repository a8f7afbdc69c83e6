/*
 * Keeps the service's log level in a cached string that stays in step with the database and the
 * local log settings. The constructor registers the service with a periodic scheduler (a timer by
 * default) and starts it with no delay and a 5-second interval. On each tick, TimeElapsed reads
 * the level from the database; when it differs from the cache, the cache and local settings are
 * updated. Saving a level writes the cache, the local settings and the database. A single-slot
 * semaphore makes every cache read and write take turns.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.LoggingService.Utilities.Scheduled;

namespace Dratavo.Connect.LoggingService.Api.Services
{
    public class LogLevelsService : ILogLevelsService, ISchedulerListener
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly TimeSpan SchedulerInterval = TimeSpan.FromSeconds(5);

        private readonly SemaphoreSlim cacheSync = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Starts as null, so a cached read can return null until the first poll or save has
        /// completed.
        /// </summary>
        private string currentLevelCache;
        private readonly IPeriodicScheduler periodicScheduler;

        public LogLevelsService(ILogDatabaseService logDatabaseService) : 
            this(logDatabaseService, new TimerPeriodicScheduler())
        {}

        public LogLevelsService(ILogDatabaseService logDatabaseService, IPeriodicScheduler periodicScheduler)
        {
            LogDatabaseService = logDatabaseService;
            this.periodicScheduler = periodicScheduler;
            this.periodicScheduler.Register(this);
            StartLogLevelInDbListener();
        }

        public ILogDatabaseService LogDatabaseService { get; }

        public async Task SaveLogLevelSettingAsync(string level)
        {
            // The lock is held across the database write so that a poll running at the same time
            // cannot read the old database value and put it back into the cache.
            using (await cacheSync.LockAsync().ConfigureAwait(false))
            {
                // The cache and local settings change before the database does; if the save
                // throws, they keep the new level until a later poll finds the old one in the
                // database and restores it.
                UpdateLogLevelInCacheAndOnDisk(level);
                await LogDatabaseService.SaveLogLevelAsync(level).ConfigureAwait(false);
            }
        }

        private void UpdateLogLevelInCacheAndOnDisk(string logLevel)
        {
            currentLevelCache = logLevel;
            LogLevelUpdater.UpdateLocalLogLevelsIfDifferent(logLevel); 
        }

        public async Task<string> GetLogLevelSettingAsync(bool useCache = true)
        {
            using (await cacheSync.LockAsync().ConfigureAwait(false))
            {
                if (useCache)
                {
                    return currentLevelCache;
                }
                
                var logLevelFromDb = await LogDatabaseService.GetLogLevelAsync().ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(logLevelFromDb))
                {
                    Log.Error("Log level from DB is invalid, continue using level {CurrentLevelCache}", currentLevelCache);
                    return currentLevelCache;
                }
                
                // For example, with the cache at "Information" and the database at "Debug", the
                // change is logged and "Debug" is written to the cache and local settings; equal
                // values cause no write.
                if (logLevelFromDb != currentLevelCache)
                {
                    Log.Information($"Received Log Level Change from DB: {currentLevelCache} -> {logLevelFromDb}");
                    UpdateLogLevelInCacheAndOnDisk(logLevelFromDb);
                }

                return currentLevelCache;
            }
        }

        public void StartLogLevelInDbListener()
        {
            // Seconds is only the seconds part of the TimeSpan, which equals the whole interval
            // only while it is under a minute.
            Log.Information($"Listening to log level in db every {SchedulerInterval.Seconds} seconds.");
            periodicScheduler.Restart(TimeSpan.Zero, SchedulerInterval);
        }

        public void TimeElapsed()
        {
            // Runs the uncached read on the thread pool and blocks the scheduler's thread until it
            // finishes, so a tick ends only after the read is done.
            Task.Run(async () => await GetLogLevelSettingAsync(false).ConfigureAwait(false)).GetAwaiter().GetResult();
        }
    }
}
