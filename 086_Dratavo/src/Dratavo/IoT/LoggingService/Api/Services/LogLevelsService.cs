/*
 * Keeps the current log level in memory, writes changes to the local log settings and the
 * database, and polls the database every five seconds through a periodic scheduler. One semaphore
 * serializes saves, cached reads and database refreshes, so the cache and local settings never
 * change concurrently. The constructor registers this instance with the scheduler before starting
 * it, so ticks reach TimeElapsed, which refreshes from the database.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Database;
using Dratavo.IoT.LoggingService.Utilities.Scheduled;

namespace Dratavo.IoT.LoggingService.Api.Services;

public class LogLevelsService : ILogLevelsService, ISchedulerListener
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public LogLevelsService(ILogDatabaseService logDatabaseService)
        : this(logDatabaseService, new TimerPeriodicScheduler())
    {
    }

    public LogLevelsService(ILogDatabaseService logDatabaseService, IPeriodicScheduler periodicScheduler)
    {
        LogDatabaseService = logDatabaseService;
        this.periodicScheduler = periodicScheduler;
        this.periodicScheduler.Register(this);
        StartLogLevelInDbListener();
    }

    private readonly SemaphoreSlim cacheSync = new SemaphoreSlim(1, 1);
    private readonly IPeriodicScheduler periodicScheduler;
    /// <summary>
    /// Null until the first save or successful poll, so a cached read before then returns null.
    /// </summary>
    private string currentLevelCache;

    public ILogDatabaseService LogDatabaseService { get; }

    public async Task SaveLogLevelSettingAsync(string level)
    {
        using (await cacheSync.LockAsync().ConfigureAwait(false))
        {
            UpdateLogLevelInCacheAndOnDisk(level);
            // Cache and local settings change before the database write, so if the write throws
            // they still hold the new level.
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
            // Example: with Info cached and Debug in the database, the change is logged and Debug
            // returned; a blank database value keeps Info.
            if (string.IsNullOrWhiteSpace(logLevelFromDb))
            {
                Log.Error("Log level from DB is invalid, continue using level {CurrentLevelCache}", currentLevelCache);
            }
            else if (logLevelFromDb != currentLevelCache)
            {
                Log.Information("Received Log Level Change from DB: " + currentLevelCache + " -> " + logLevelFromDb);
                UpdateLogLevelInCacheAndOnDisk(logLevelFromDb);
            }

            return currentLevelCache;
        }
    }

    private static readonly TimeSpan SchedulerInterval = TimeSpan.FromSeconds(5);
    public void StartLogLevelInDbListener()
    {
        Log.Information($"Listening to log level in db every {SchedulerInterval.Seconds} seconds.");
        periodicScheduler.Restart(TimeSpan.Zero, SchedulerInterval);
    }

    public void TimeElapsed()
    {
        // Blocks the scheduler's calling thread until the database poll finishes; GetResult
        // rethrows any failure to the scheduler.
        Task
            .Run(async () => await GetLogLevelSettingAsync(useCache: false).ConfigureAwait(false))
            .GetAwaiter().GetResult();
    }
}
