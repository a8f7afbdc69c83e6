/*
 * Gathers activity-tracking packs from many writers in a bounded in-memory channel and writes them
 * to the database in pages. Init must run first: it creates the channel and the cancellation
 * source, then starts a background pass. That pass asks the database service to stop pages of
 * executions, actions and then activities, using the startup time and a reboot reason. Add
 * enqueues packs, and SyncLoopAsync drains them into the DbSyncPacksContainer and saves them
 * through the action scheduler, first inserts, then updates, then counters. A semaphore lets only
 * one sync pass run at a time, and a Cache resource counter follows the packs queued, dequeued and
 * dropped.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.Telemetry;
using Serilog;
using Microsoft.Extensions.Options;
using System.Threading.Channels;
using System.Diagnostics;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

/// <summary>
/// Attach the Synchronization Service to the ASP.NET Core Middleware:
/// BEFORE middleware.UseResponseCompression()
/// </summary>
public class ActivityTrackingDbSynchronizer : IDisposable, IActivityTrackingDbSynchronizer
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()?.DeclaringType);

    const string StopOnStartupReasonText = "Terminated by the system reboot";

    /// <summary>
    /// Capacity one: held by a single SyncLoopAsync pass at a time, and other callers do not wait
    /// for it.
    /// </summary>
    private readonly SemaphoreSlim DbSyncSemaphore = new(1, 1);
    /// <summary>
    /// Holds the current page of raw packs and their parsed form between passes. PageToInsert is
    /// not cleared when the first save of a page fails, so those packs are tried again by the next
    /// pass.
    /// </summary>
    private readonly DbSyncPacksContainer container = new();

    private readonly ActivityTrackingConfig config;
    private readonly IActivityTrackingDatabaseService activityTrackingDatabaseService;
    private readonly IActionScheduler actionScheduler;
    private readonly ActivityTrackingTelemetryHub? teleHub;
    private readonly IResourceMonitor resourceMonitor;

    private Channel<DbSynchronizerPack>? channel;
    private CancellationTokenSource? cancellationTokenSource;
    private Task? startupCleanupTask;
    private bool disposed;
    private readonly DateTimeOffset startupTime;
    private ThrottledErrorLogger throttledErrorLogger;

    public ActivityTrackingDbSynchronizer(IOptions<ActivityTrackingConfig> options,
                                          IActivityTrackingDatabaseService activityTrackingDatabaseService,
                                          IActionScheduler actionScheduler,
                                          ITelemetryService telemetryService,
                                          IResourceMonitor resourceMonitor)
    {
        config = options.Value;

        // A deactivated service is still built and Init still creates the channel, but Add
        // discards every pack.
        if (config.Deactivated)
        {
            Log.Error("Synchronization with database is deactivated by the configuration");
        }

        startupTime = DateTimeOffset.UtcNow;
        this.activityTrackingDatabaseService = activityTrackingDatabaseService;
        this.actionScheduler = actionScheduler;
        teleHub = telemetryService.GetTelemetryHub<ActivityTrackingTelemetryHub>("ActivityTracking");
        this.resourceMonitor = resourceMonitor;
        throttledErrorLogger = new(Log, 60);
    }

    public void Init()
    {
        // SyncQueueSize caps how many packs wait in memory; there is one reader, the sync pass,
        // and many writers. With DropOldest, a full queue evicts its oldest pack and calls
        // ChannelItemDroppedHandler instead of failing the write.
        var channelOptions = new BoundedChannelOptions(config.SyncQueueSize)
        {
            SingleReader = true,
            SingleWriter = false,
            FullMode = BoundedChannelFullMode.DropOldest
        };

        channel = System.Threading.Channels.Channel.CreateBounded<DbSynchronizerPack>(channelOptions, ChannelItemDroppedHandler);
        cancellationTokenSource = new();

        // The startup cleanup runs in the background and is not awaited here; SyncLoopAsync does
        // not wait for it either.
        startupCleanupTask = Task.Run(StartupCleanupTaskAsync);
    }

    public void Dispose()
    {
        if (!disposed)
        {
            // Requires Init to have run, since the token source is created there; a SyncLoopAsync
            // pass checks the token only between steps.
            cancellationTokenSource!.Cancel();
            disposed = true;
        }
    }

    public void Add(DbSynchronizerPack pack)
    {
        if (!config.Deactivated)
        {
            if (channel!.Writer.TryWrite(pack))
            {
                teleHub?.SyncItemQueued();
                // The Cache resource tracks packs waiting in the queue: +1 here, −1 on drop or
                // dequeue. Example: SyncQueueSize 2 and three adds give +3, then one eviction
                // gives −1, leaving 2.
                resourceMonitor?.ChangeResource(ResourceTypeIds.Cache, 1);
            }
            else
            {
                teleHub?.SyncItemDropped();
                teleHub?.CountFailures();
                throttledErrorLogger.TryReportError("Failed to add an item into activity tracking synchronization queue");
            }
        }
    }

    /// <summary>
    /// Called by the channel for each pack it evicts; that pack is lost, so this handler only
    /// reverses its Cache count and reports the drop.
    /// </summary>
    private void ChannelItemDroppedHandler(DbSynchronizerPack pack)
    {
        resourceMonitor?.ChangeResource(ResourceTypeIds.Cache, -1);
        teleHub?.SyncItemDropped();
        teleHub?.CountFailures();
        throttledErrorLogger.TryReportError("Activity tracking synchronization queue is full");
    }

    /// <summary>
    /// A cleanup in-progress trackable objects by TerminatedAt
    /// Until a record is defined as a child object, 
    /// it's safe to set it as terminated too
    /// </summary>
    private async Task StartupCleanupTaskAsync()
    {
        var sw = Stopwatch.StartNew();

        try
        {
            // Any exception that escapes Retry.DoAsync, including the watchdog exception from
            // CleanupOnStartUpAsync, is counted and logged here and not rethrown.
            await Retry.DoAsync(CleanupOnStartUpAsync, TimeSpan.FromSeconds(1), 3);
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to update activities state on startup");
        }

        Log.Debug("Startup cleanup is finished, it took {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
    }

    private async Task CleanupOnStartUpAsync()
    {
        // One watchdog budget is shared by all three stages, and each do-while runs at least once.
        // Example with budget 5 and page size 100: executions return 100, 100, 40 (budget 2);
        // actions return 100, 100, 100 (budget −1, loop ends); activities still run once (−2);
        // then the method throws.
        var watchDogCounter = config.StartupResetWatchdogCyclesCount;
        var pageSize = config.StartupResetPageSize;
        using var dbContext = await activityTrackingDatabaseService.GetDatabaseConnectionContextAsync();

        int count;

        do
        {
            // A full page (count equal to pageSize) means more rows may remain, so the stage
            // repeats, and a shorter page ends it.
            count = await activityTrackingDatabaseService.StopPageOfExecutionsAsync(
                dbContext, pageSize, startupTime, startupTime, StopOnStartupReasonText);
            watchDogCounter--;
        }
        while (count == pageSize && watchDogCounter >= 0);

        do
        {
            count = await activityTrackingDatabaseService.
                StopPageOfActionsAsync(dbContext, pageSize, startupTime, startupTime, StopOnStartupReasonText);
            watchDogCounter--;
        }
        while (count == pageSize && watchDogCounter >= 0);

        do
        {
            count = await activityTrackingDatabaseService.
                StopPageOfActivitiesAsync(dbContext, pageSize, startupTime, startupTime, StopOnStartupReasonText);
            watchDogCounter--;
        }
        while (count == pageSize && watchDogCounter >= 0);

        // A negative budget means the budget ran out in some stage, even if the last stage ended
        // on a short page.
        if (watchDogCounter < 0)
        {
            throw new Exception($"Termination of active Activity Tracking items took suspiciously much iterations, more than {config.StartupResetWatchdogCyclesCount}");
        }
    }

    /// <summary>
    /// One pass: it saves any leftovers, drains the channel page by page, then saves the partial
    /// last page. It returns at once after Dispose.
    /// </summary>
    public async Task SyncLoopAsync()
    {
        var cancellationToken = cancellationTokenSource!.Token;

        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Dramatically reduce lock contention:
        // Use TryEnter to ensure that the same task is not used for writing to the database simultaneously
        // By using WaitAsync(0) we prevent a pipeling queue
        if (!await DbSyncSemaphore.WaitAsync(0))
        {
            return;
        }

        try
        {
            var itemsCount = 0;
            var pagesCount = 0;
            var sw = Stopwatch.StartNew();
            using var dbContext = await activityTrackingDatabaseService.GetDatabaseConnectionContextAsync();

            // The first call works on whatever PageToInsert kept from a failed pass, so leftovers
            // are saved before any new pack is read; otherwise the page may have nothing to save.
            var (success, increment) = await ParseSavePacksPageAsync(dbContext, cancellationToken);

            if (!success)
            {
                // Returning here leaves unsaved packs in the container, and the finally block
                // still releases the semaphore.
                return;
            }

            itemsCount += increment;
            pagesCount++;


            // Pages fill up to PageSize before each save. Example: PageSize 100 with 250 queued
            // packs saves 100 and 100 inside this loop and the last 50 in the flush below.
            while (channel!.Reader.TryRead(out var pack) && !cancellationToken.IsCancellationRequested)
            {
                container.PageToInsert.Add(pack);
                teleHub?.SyncItemDequeued();
                resourceMonitor?.ChangeResource(ResourceTypeIds.Cache, -1);

                if (container.PageToInsert.Count >= config.PageSize)
                {
                    (success, increment) = await ParseSavePacksPageAsync(dbContext, cancellationToken);

                    if (!success)
                    {
                        return;
                    }

                    itemsCount += increment;
                    pagesCount++;

                }
            }

            //Flush everything else in the page
            if (container.PageToInsert.Count > 0)
            {
                (success, increment) = await ParseSavePacksPageAsync(dbContext, cancellationToken);

                if (!success)
                {
                    return;
                }

                itemsCount += increment;
                pagesCount++;
            }

            // Only passes that saved at least one pack write this debug line.
            if (itemsCount > 0)
            {
                Log.Debug("Synchronization of {ItemsCount} items in {PagesCount} page(s) took {SwElapsedMilliseconds} ms", itemsCount, pagesCount, sw.ElapsedMilliseconds);
            }
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so a failing pass shows up only in telemetry and the
            // log.
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to synchronize a page of items");
        }
        finally
        {
            DbSyncSemaphore.Release();
        }
    }

    /// <summary>
    /// Saves in two phases: first whatever the container already holds parsed, then PageToInsert
    /// once ParseStorePage has parsed it. increment is the raw pack count taken before saving. A
    /// failure in the first phase returns (false, 0) and keeps PageToInsert, which is replaced with
    /// an empty list only after the second phase.
    /// </summary>
    private async Task<(bool success, int increment)> ParseSavePacksPageAsync(DatabaseConnectionContext dbContext, CancellationToken cancellationToken)
    {
        var increment = container.PageToInsert.Count;

        if (!await ScheduledSaveToDbAsync(dbContext, cancellationToken)) return (false, 0);
        container.ParseStorePage();
        await ScheduledSaveToDbAsync(dbContext, cancellationToken);

        container.PageToInsert = [];
        return (true, increment);
    }

    private async Task<bool> ScheduledSaveToDbAsync(DatabaseConnectionContext dbContext, CancellationToken cancellationToken)
    {
        // Nothing parsed means nothing to save, which counts as success and skips the scheduler.
        if (!container.AnyParsed()) return true;

        // The tracker is disposed at the start of the callback and again in finally, so it ends
        // even if the callback never runs or throws first.
        var waitTimeTracker = teleHub?.ScheduleDbSync();

        try
        {
            // result is read after ScheduleDbOperationAsync completes, and it stays false unless
            // the callback has set it by then.
            var result = false;
            await actionScheduler.ScheduleDbOperationAsync("ActivityTrackingSynchronization", async actionRequest =>
            {
                //We consider the time before the actual processing server-side as the Service latency
                waitTimeTracker?.Dispose();
                result = await SaveToDbAsync(dbContext, cancellationToken);
            });

            return result;
        }
        finally
        {
            waitTimeTracker?.Dispose();
        }
    }

    /// <summary>
    /// Saves the container in three steps and empties each part after its step; the counts returned
    /// by the Empty calls add up to itemsSynced. Cancellation between steps returns false and
    /// leaves the later parts in the container. Any exception is counted, logged and turned into
    /// false.
    /// </summary>
    private async Task<bool> SaveToDbAsync(DatabaseConnectionContext dbContext, CancellationToken cancellationToken)
    {
        try
        {
            var teleStopwatch = teleHub?.StartDbSync();
            ITracingActivity? tracer = null;

            using (teleStopwatch)
            {
                tracer = teleHub?.StartDbSyncTracing();

                using (tracer)
                {
                    // Always insert Activities first to satisfy foreign key constraints
                    await activityTrackingDatabaseService.InsertTrackableObjectsAsync(dbContext, container);
                    var itemsSynced = container.EmptyInserts();

                    if (cancellationToken.IsCancellationRequested) return false;

                    // Always update Activities first to satisfy WHERE-clause constraints
                    await activityTrackingDatabaseService.UpdateTrackableObjectsAsync(
                        dbContext,
                        container,
                        activities =>
                        {
                            if (tracer != null)
                            {
                                // Only activities whose ProgressState is Completed are tagged by
                                // id; the query is lazy and runs when Any and the tag read it.
                                var onlyCompletedActivities = activities.Where(x => x.ProgressState == (short)ActivityTrackingProgressState.Completed)
                                    .Select(x => x.ActivityId.ToString());

                                if (onlyCompletedActivities.Any()) //to avoid extra metrics
                                {
                                    tracer?.AddTag("TrackIds", onlyCompletedActivities);
                                }
                            }
                        });

                    itemsSynced += container.EmptyUpdates();

                    if (cancellationToken.IsCancellationRequested) return false;

                    // Always update Counters at last to avoid counter overflow
                    await activityTrackingDatabaseService.UpdateTrackableObjectCountersAsync(dbContext, container);
                    itemsSynced += container.EmptyCounters();

                    if (tracer != null)
                    {
                        if (itemsSynced > 0)
                        {
                            tracer.AddTag("SyncedItems", itemsSynced);
                        }
                        else
                        {
                            tracer.SetUseless(); //to reduce metric pollution with empty traces
                        }
                    }
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to save activity tracking items to the database");
            return false;
        }
    }
}
