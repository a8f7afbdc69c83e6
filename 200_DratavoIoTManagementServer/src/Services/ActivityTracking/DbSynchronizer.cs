using log4net;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking
{
    /// <summary>
    /// Implements a background task to synchronize activity tracking info with database
    /// </summary>
    internal class DbSynchronizer : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region DB operation reties delays config
        // the numbers are in ms. If perform retires cicle after cicle, the last delay is used for all
        private static readonly int[] RetryDelaysMs = { 100, 500, 500, 1000, 1000, 2000, 3000, 4000, 5000, 10000 };
        #endregion

        #region Config
        // the number of activities inserted/upserted in a single transaction/page
        private const int PageSize = 2500;
        // the number of activities updated in a single transaction/page in the startup cleanup call
        private const int StartupResetPageSize = 10000;
        // the maneries and circles infinite loops threshold in startup cleanup - it has to go though an unbelievably big amount of activities to overflow this
        private const int StartupResetWatchdogCyclesCount = 1000;
        // the reason of stop of activities and executed action on service startup
        private const string StopOnStratupReasonText = "Terminated by the system reboot";
        #endregion

        #region Private fields
        // signaling channel
        private Channel<DbSynchronizerPack> channel;
        // management of the background sync loop
        private CancellationTokenSource cancellationTokenSource;
        // background task to cleans up stale activities on service startup
        private Task startupCleanupTask;
        // background task to sync with database
        private Task syncLoopTask;

        // DB connection
        private readonly IActivityTrackingDatabaseService activityTrackingDatabaseService;
        // telemetry hub
        private readonly ActivityTrackingTelemetryHub teleHub;

        // "disposed" flag
        private bool disposed;
        // raw "deactived by config" flag - for reporing puposes mainly, anyway worker is NOT instantiated and loop is not started if set
        private readonly bool deactivated;
        // config: how many retries to do if DB operation failed
        private int dbSyncRetriesCount;
        #endregion

        // Timestamp of the service startup to determine which activities are not controlled anymore
        public readonly DateTimeOffset sartupTime;

        /// <summary>
        /// Reads the deactivated flag and retry count once; later config changes do not affect this
        /// instance. Init() must still be called before Add() when not deactivated, since the
        /// channel is created there.
        /// </summary>
        public DbSynchronizer(ActivityTrackingConfig config, IActivityTrackingDatabaseService activityTrackingDatabaseService, ActivityTrackingTelemetryHub teleHub)
        {
            deactivated = config.Deactivated;
            dbSyncRetriesCount = config.DbSyncRetriesCount;
            if (deactivated)
            {
                Log.Error("Synchronization with database is deactivated by the configuration");
            }
            // Taken at construction, so everything started before this instance exists is treated
            // as stale by the startup cleanup, which stops it using this same time.
            sartupTime = DateTimeOffset.UtcNow;
            this.activityTrackingDatabaseService = activityTrackingDatabaseService;
            this.teleHub = teleHub;
        }

        /// <summary>
        /// Creates the channel and starts both background tasks. It has no guard, so calling it
        /// twice replaces the channel and the token source while the first loop keeps running on
        /// the old ones.
        /// </summary>
        public void Init()
        {
            // create the channel
            UnboundedChannelOptions unboundedChannelOptions = new()
            {
                SingleReader = true,
                SingleWriter = false
            };
            // Unbounded, so Add never blocks or drops while the channel is open, but memory grows
            // for as long as writes outpace the database. Only SyncLoopAsync reads, which matches
            // SingleReader.
            channel = Channel.CreateUnbounded<DbSynchronizerPack>(unboundedChannelOptions);
            // create Cancellation Token
            cancellationTokenSource = new CancellationTokenSource();

            // spin up 2 background tasks - one to cleanup all at startup and one for main loop
            startupCleanupTask = Task.Run(StartupCleanupTaskAsync);
            syncLoopTask = Task.Run(SyncLoopAsync);
        }

        /// <summary>
        /// Only cancels the sync loop. The startup cleanup runs with CancellationToken.None and
        /// goes on to its end. The channel is not completed, so items still queued are not flushed.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                cancellationTokenSource.Cancel();
                disposed = true;
            }
        }

        /// <summary>
        /// Adds an entry to the synchronizer queue
        /// </summary>
        /// <param name="pack">DbSynchronizerPack with things to work on</param>
        public void Add(DbSynchronizerPack pack)
        {
            // When deactivated, Init may never have run and the channel may be null, so this guard
            // is what keeps Add from touching it.
            if(!deactivated)
            {
                teleHub?.SyncItemQueued();
                // it always works unless the channel has been closed. TryWrite() is ligher than WriteAsync()
                channel.Writer.TryWrite(pack);
            }
        }

        #region Startup cleanup of activity tracking in DB
        private async Task StartupCleanupTaskAsync()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Uses CancellationToken.None, so on repeated failure this retries until the
            // configured count is used up, even after Dispose.
            if (!await RunWithRetriesAsync("Startup cleanup", CancellationToken.None, CleanupOnStartUpAsync))
            {
                teleHub?.CountFailures();
                Log.Error("Falied to update activities state on startup");
            }
            Log.Debug($"Startup cleanu is finished, it took {sw.ElapsedMilliseconds} ms");
        }

        private async Task CleanupOnStartUpAsync()
        {
            // The budget is shared by all three phases, so 1000 page calls in total, not 1000 per
            // phase. A phase keeps paging only while a full page of 10000 comes back.
            int watchDogCounter = StartupResetWatchdogCyclesCount;
            int itemsTerminated;
            // terminate of inprogress executions
            do
            {
                itemsTerminated = await activityTrackingDatabaseService.StopPageOfExecutionsAsync(StartupResetPageSize, sartupTime, sartupTime, StopOnStratupReasonText);
                watchDogCounter--;
            }
            while (itemsTerminated == StartupResetPageSize && watchDogCounter >= 0);

            // terminate of inprogress actions
            do
            {
                itemsTerminated = await activityTrackingDatabaseService.StopPageOfActionsAsync(StartupResetPageSize, sartupTime, sartupTime, StopOnStratupReasonText);
                watchDogCounter--;
            }
            while (itemsTerminated == StartupResetPageSize && watchDogCounter >= 0);

            // terminate of inprogress activities
            do
            {
                itemsTerminated = await activityTrackingDatabaseService.StopPageOfActivitiesAsync(StartupResetPageSize, sartupTime, sartupTime, StopOnStratupReasonText);
                watchDogCounter--;
            }
            while (itemsTerminated == StartupResetPageSize && watchDogCounter >= 0);

            // Only the exact value 0 throws. A loop that keeps going can leave the counter at -1,
            // which does not throw here.
            if (watchDogCounter == 0)
            {
                throw new Exception($"Termination of active Activity Tracking items took suspiciously much iterations, more than {StartupResetWatchdogCyclesCount}");
            }
        }
        #endregion

        #region Sync loop
        /// <summary>
        /// Each pass waits for data and then sleeps 500 ms so more items gather into one batch.
        /// Exceptions are logged and the loop carries on, so one failed page does not stop syncing.
        /// </summary>
        private async Task SyncLoopAsync()
        {
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            // Created outside the loop, so if a push throws partway, the items already added stay
            // and are pushed again on the next pass.
            List<DbSynchronizerPack> pageToInsert = [];
            // basically infinite loop
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await channel.Reader.WaitToReadAsync(cancellationToken);
                    // alowing some time to accumulate a bigger page
                    await Task.Delay(500, cancellationToken);
                    int itemsCount = 0, pagesCount = 0;
                    Stopwatch sw = Stopwatch.StartNew();
                    // read out the buffer till either it is empty or cancellation is requested
                    while (channel.Reader.TryRead(out DbSynchronizerPack itemToInsert) && cancellationToken.IsCancellationRequested == false)
                    {
                        teleHub?.SyncItemDequeued();
                        itemsCount++;
                        pageToInsert.Add(itemToInsert);
                        // Pushes every 2500 items, so 6000 queued items give pages of 2500, 2500
                        // and a final flush of 1000.
                        if (pageToInsert.Count >= PageSize)
                        {
                            using Dratavo.IoT.Telemetry.ITelemetryStopwatch syncTracker = teleHub?.StartDbSync();
                            await PushPacksPageAsync(pageToInsert, cancellationToken);
                            pagesCount++;
                            pageToInsert = new List<DbSynchronizerPack>();
                        }
                    }
                    // flush what's left in the buffer
                    if (pageToInsert.Any())
                    {
                        using Dratavo.IoT.Telemetry.ITelemetryStopwatch syncTracker = teleHub?.StartDbSync();
                        await PushPacksPageAsync(pageToInsert, cancellationToken);
                        pagesCount++;
                        pageToInsert = new List<DbSynchronizerPack>();
                    }
                    Log.Debug($"Synchronization of {itemsCount} items in {pagesCount} page(s) took {sw.ElapsedMilliseconds} ms");
                }
                catch (Exception e)
                {
                    teleHub?.CountFailures();
                    Log.Error("Failed to syncronize a page of items", e);
                }
            }
        }

        /// <summary>
        /// Splits one mixed page into typed lists. Inserts run before state updates, and state
        /// updates before counters, so updates and counters can rely on rows inserted from the same
        /// page. A failed step that has used up its retries does not stop the later steps.
        /// </summary>
        private async Task PushPacksPageAsync(List<DbSynchronizerPack> page, CancellationToken cancellationToken)
        {
            // object types to insert, some structures are redundant
            List<ActivityInitiatorEntity> initiators = [];
            List<ActivityEntity> activities = [];
            List<ActivityActionEntity> actions = [];
            List<ActivityTargetEntity> targets = [];
            List<ActivityExecutionEntity> executions = [];
            List<ActivityArtefactEntity> artifacts = [];

            // super lists with all XXXsTateDtos
            List<UpdateStateDto> activitiesUpdates = [];
            List<UpdateStateDto> actionsUpdates = [];
            List<UpdateStateDto> executionUpdates = [];

            // couters calcultation
            List<UpdateStateCountersDto> activityCounters = [];
            List<UpdateStateCountersDto> actionCounters = [];

            // make clear insert and update packs out ot single channel - it was easier and faster to implement than having 2 separate
            foreach (DbSynchronizerPack pack in page)
            {
                switch (pack.ContentType)
                {
                    case DbSynchronizerPackTypes.Initiator:
                        initiators.Add((ActivityInitiatorEntity)pack.Content);
                        break;
                    case DbSynchronizerPackTypes.Activity:
                        activities.Add((ActivityEntity)pack.Content);
                        break;
                    case DbSynchronizerPackTypes.Action:
                        actions.Add((ActivityActionEntity)pack.Content);
                        break;
                    case DbSynchronizerPackTypes.Target:
                        targets.Add((ActivityTargetEntity)pack.Content);
                        break;
                    // Both execution kinds are inserted, but only the new-target kind also adds
                    // one to its action's target count, so the same target is not counted twice.
                    case DbSynchronizerPackTypes.ExecutionForActionNewTarget:
                    case DbSynchronizerPackTypes.ExecutionForActionKnownTarget:
                        ActivityExecutionEntity execution = (ActivityExecutionEntity)pack.Content;
                        // The cast to ActivityExecutionEntity throws InvalidCastException if
                        // Content does not match ContentType. That aborts the whole page, which
                        // SyncLoopAsync catches.
                        if (pack.ContentType == DbSynchronizerPackTypes.ExecutionForActionNewTarget)
                        { // increment couters for action only for executions of a known action on a new target
                            if (execution.ActivityActionId != null)
                            {
                                actionCounters.Add(new UpdateStateCountersDto()
                                {
                                    ActivityId = execution.ActivityId,
                                    ActionId = execution.ActivityActionId,
                                    TargetsCount = 1
                                });
                            }
                        }
                        // adding execution entry itself
                        executions.Add(execution);
                        break;
                    case DbSynchronizerPackTypes.Artefact:
                        artifacts.Add((ActivityArtefactEntity)pack.Content);
                        break;

                    case DbSynchronizerPackTypes.ActivityState:
                        activitiesUpdates.Add((UpdateStateDto)pack.Content);
                        break;
                    case DbSynchronizerPackTypes.ActionState:
                        actionsUpdates.Add((UpdateStateDto)pack.Content);
                        break;
                    case DbSynchronizerPackTypes.ExecutionStateForActionNewTarget:
                    case DbSynchronizerPackTypes.ExecutionStateForActionKnownTarget:
                        UpdateStateDto updateExecution = (UpdateStateDto)pack.Content;
                        if (pack.ContentType == DbSynchronizerPackTypes.ExecutionStateForActionNewTarget)
                        {
                            if (updateExecution.ParentActionId.HasValue)
                            {
                                actionCounters.Add(new UpdateStateCountersDto()
                                {
                                    ActivityId = updateExecution.ActivityId,
                                    ActionId = updateExecution.ParentActionId,
                                    TargetsCount = 1
                                });
                            }
                        }
                        executionUpdates.Add(updateExecution);
                        break;
                    case DbSynchronizerPackTypes.ActivityCounters:
                        activityCounters.Add((UpdateStateCountersDto)pack.Content);
                        break;
                    case DbSynchronizerPackTypes.ActionCounters:
                        actionCounters.Add((UpdateStateCountersDto)pack.Content);
                        break;

                    case DbSynchronizerPackTypes.LinkargetToAction:
                        LinkObjectsDto castedContent = (LinkObjectsDto)pack.Content;
                        // The link adds one target to the action's counter only when both ids are
                        // present. No entity is written for it in this method.
                        if(castedContent.ActionId.HasValue && castedContent.TargetId.HasValue)
                        {
                            actionCounters.Add(new UpdateStateCountersDto()
                            {
                                ActivityId = castedContent.ActivityId,
                                ActionId = castedContent.ActionId,
                                TargetsCount = 1
                            });
                        }
                        break;
                    default:
                        Log.Error($"Unknown type of a sync package {pack.ContentType}");
                        break;
                }
            }
            // sync insert of the page content
            await RunWithRetriesAsync(
                "Insert trackable objects",
                cancellationToken,
                () => activityTrackingDatabaseService.InsertTrackableObjectsAsync(activities, initiators, actions, targets, executions, artifacts));

            // Checked between steps so shutdown stops before the next database call. Any steps
            // left are dropped.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            // sync update of the page content
            await RunWithRetriesAsync(
                "Update trackable objects",
                cancellationToken,
                () => activityTrackingDatabaseService.UpdateTrackableObjectsAsync(activitiesUpdates, actionsUpdates, executionUpdates));

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            // sync update of the page counters
            await RunWithRetriesAsync(
                "Update trackable objects couters",
                cancellationToken,
                () => activityTrackingDatabaseService.UpdateTrackableObjectCoutersAsync(activityCounters, actionCounters));
        }

        /// <summary>
        /// Returns true on success and false when the retries are used up or the delay is
        /// cancelled. It never throws, except for cancellation from Task.Delay, which surfaces as
        /// OperationCanceledException. With N retries there are N+1 tries in total.
        /// </summary>
        private async Task<bool> RunWithRetriesAsync(string jobName, CancellationToken cancellationToken, Func <Task> job)
        {
            int nextRetryIndex = 0;
            int tryNumber = 0;
            int retryCounter = 0;
            do
            {
                try
                {
                    tryNumber++;
                    await job();
                    return true;
                }
                catch (Exception e)
                {
                    // log into log file with verbosity, for the telemetry standard failure operation is more suitable
                    Log.Error($"Failed to perform {jobName} due to exception (try #{tryNumber})", e);
                }
                if (++retryCounter > dbSyncRetriesCount)
                {
                    teleHub?.CountFailures();
                    Log.Error($"Synchronization operation {jobName} has failed. All {dbSyncRetriesCount} retries have failed. Not synchronized data can be lost");
                    return false;
                }
                // The first retry uses index 1, so the 100 ms entry is never used. Past the end of
                // the table, the last value, 10000 ms, repeats. With 3 retries the waits are 500,
                // 500 and 1000 ms.
                nextRetryIndex = nextRetryIndex < (RetryDelaysMs.Length - 1) ? nextRetryIndex + 1 : (RetryDelaysMs.Length - 1);
                int currentRetryDelayMs = RetryDelaysMs[nextRetryIndex];
                Log.Error($"Synchronization operation {jobName} has failed. Retry after {currentRetryDelayMs}ms, it will be try #{tryNumber + 1}");
                await Task.Delay(currentRetryDelayMs, cancellationToken);
            }
            while (!cancellationToken.IsCancellationRequested);
            Log.Error($"Failed to perform {jobName}. It was cancelled");
            return false;
        }
        #endregion; Sync Loop
    }
}
