/*
 * Runs a timer-driven background loop that sends a device search message to each connection of
 * each accepted REST API definition. After a configured delay, it sends a device discovery message
 * to the connections whose search succeeded. The loop exists only while three conditions all hold:
 * the job may be started, a connection has been reported, and a matching API definition has been
 * registered. TryChangeState re-evaluates these conditions under a lock on every call and creates
 * or tears down the cancellation source, the timer and the loop task. Each phase fans out worker
 * tasks through a tracker sized from MaxConcurrentConnections, and each worker reports outcomes
 * through telemetry and the log.
 */
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.TasksTools;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using System.Collections.Concurrent;
using System.Reflection;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class PicPeriodicJob : IDisposable
    {
        private const string DefaultProtocolToProcess = RestConstants.EPSON_PIC;
        /// <summary>
        /// Lower bound, in seconds, for the timer period unless Debug is set; GetJobPeriodSec
        /// applies it.
        /// </summary>
        private const int MinAllowedJobPeriodSec = 300;

        /// <summary>
        /// May be null, but then deactivated is true, and every path that reads settings is reached
        /// only after a deactivated check returns early.
        /// </summary>
        private PicPeriodicJobSettings settings;
        private TimeProvider timeProvider;
        private IMultiTaskTrackerFactory multiTaskTrackerFactory;
        private IRestStateObject restStateObject;
        private IPicMessagesSender picMessagesSender;
        private IPicTelemetryService telemetryService;

        private CancellationTokenSource cts;
        private PeriodicTimer timer;
        /// <summary>
        /// Together with the three flags below, running is written only inside TryChangeState under
        /// synObj. It is true exactly while a cts, a timer and a loop task exist.
        /// </summary>
        private bool running;
        private bool canBeStarted;
        private bool connectionSet;
        private bool picApiRegistered;
        private bool deactivated;

        /// <summary>
        /// Case-insensitive set of API ids the job accepts. It is seeded only with the default id,
        /// so only that API passes ApiDefinitionFilter.
        /// </summary>
        private HashSet<string> protocolsToProcess;
        /// <summary>
        /// Accepted API definitions keyed by id. It is concurrent because TryAddApiDefinitions can
        /// run while the loop enumerates the values.
        /// </summary>
        private ConcurrentDictionary<string, RestAPI> existingProtocolsToProcess;

        /// <summary>
        /// Guards the flags, cts and timer, and the running check in the loop.
        /// </summary>
        private object synObj = new object();

        public PicPeriodicJob(
            IRestStateObject restStateObject,
            IPicMessagesSender picMessagesSender,
            TimeProvider timeProvider,
            IMultiTaskTrackerFactory multiTaskTrackerFactory,
            IPicTelemetryService telemetryService)
        {
            settings = restStateObject.PicPeriodicJobSettings;
            // The job runs only where the settings set Deactivated to false; without settings it
            // stays off.
            deactivated = settings?.Deactivated ?? true;

            this.restStateObject = restStateObject;
            this.picMessagesSender = picMessagesSender;
            this.timeProvider = timeProvider;
            this.multiTaskTrackerFactory = multiTaskTrackerFactory;
            this.telemetryService = telemetryService;

            protocolsToProcess = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { DefaultProtocolToProcess };
            existingProtocolsToProcess = new ConcurrentDictionary<string, RestAPI>();

            // With active settings this marks the job startable; the loop still waits for a
            // connection and an API definition.
            TryChangeState(!deactivated, default, default);
        }

        /// <summary>
        /// Clears canBeStarted, which stops a running loop. Only the constructor passes true for
        /// it, so a disposed job cannot start again.
        /// </summary>
        public void Dispose() => TryChangeState(canBeStarted: false, default, default);

        public void SetConnectionPresent() => TryChangeState(default, connectionPresent: true, default);

        /// <summary>
        /// Clears the connection flag; if the loop is running, it is cancelled and its timer
        /// disposed.
        /// </summary>
        public void RemoveConnection() => TryChangeState(default, connectionPresent: false, default);

        public void TryAddApiDefinitions(RestAPI restAPI)
        {
            if (deactivated)
            {
                return;
            }

            // TryAdd fails for an id already stored, so a duplicate keeps the first definition and
            // does not signal again.
            if (ApiDefinitionFilter(restAPI.Id) && existingProtocolsToProcess.TryAdd(restAPI.Id, restAPI))
            {
                TryChangeState(default, default, picApiRegistered: true);
            }
        }

        /// <summary>
        /// Runs until the token is cancelled or the timer is disposed. PeriodicTimer fires its
        /// first tick one full period after creation, so no cycle runs at start.
        /// </summary>
        private async Task PeriodicJobLoopAsync(PeriodicTimer timerRef, CancellationToken cancellationToken)
        {
            telemetryService.SignalPicJobStarted();

            try
            {
                // Returns false once the timer is disposed; a cancelled token makes it throw
                // instead, which the outer catch handles.
                while (await timerRef.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
                {
                    try
                    {
                        lock (synObj)
                        {
                            // A tick can still arrive after a stop was requested, and such ticks
                            // are skipped.
                            if (!running || cancellationToken.IsCancellationRequested)
                            {
                                continue;
                            }
                        }

                        if (CheckSystemOverloaded())
                        {
                            telemetryService.SignalPicJobCycleSkipped();
                            Log.Debug("System is overloaded, skip this cycle");
                            continue;
                        }

                        telemetryService.SignalPicJobCycleRun();

                        /*
                         * 1. Searching for instances to search for new devices
                         */
                        var picInstancesScheduledForDiscoverDevices = await PeriodicJobLoopSearchingAsync(cancellationToken);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            continue;
                        }

                        // When no search returned Success, the delay and the discovery phase are
                        // skipped for this cycle.
                        if (!picInstancesScheduledForDiscoverDevices.Any())
                        {
                            continue;
                        }

                        /*
                         * 2. Delay between search and discovery
                         */
                        await Task.Delay(TimeSpan.FromSeconds(settings.DiscoveryStepDelaySec), timeProvider, cancellationToken);

                        /*
                         * 3. Request for new devices
                         */
                        await PeriodicJobLoopDiscoverDevicesAsync(picInstancesScheduledForDiscoverDevices, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation inside a cycle only ends that cycle; the next
                        // WaitForNextTickAsync on the cancelled token throws, and the outer catch
                        // ends the loop.
                        Log.Info("Main processing logic cycle of the Pic periodic job is interrupted due to cancellation");
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged, and the loop waits for the next tick
                        // instead of ending.
                        telemetryService.SignalPicJobFailure();
                        Log.Error("Exception when processing a timer event", ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Main processing logic of the Pic periodic job is stopped due to cancellation");
            }
        }

        /// <summary>
        /// Launches one search worker per PIC instance, then waits for all of them. It returns the
        /// instances whose search answered Success, for the discovery phase.
        /// </summary>
        private async Task<ConcurrentBag<PicInfo>> PeriodicJobLoopSearchingAsync(CancellationToken cancellationToken)
        {
            // A ConcurrentBag because workers add to it from thread-pool threads.
            var picInstancesScheduledForDiscoverDevices = new ConcurrentBag<PicInfo>();
            var searchTasksWaiting = multiTaskTrackerFactory.Build(settings.MaxConcurrentConnections);

            foreach (var picInfo in GetAllPicInstances())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    // Stops launching new workers, but workers already started are still awaited
                    // below.
                    break;
                }

                // Awaited before each launch so the tracker, built with MaxConcurrentConnections,
                // can hold back the next worker. Each worker calls CompleteTask in its finally.
                _ = await searchTasksWaiting.TryStartTaskAsync(cancellationToken);
                // Not awaited; completion is observed only through the tracker, and the worker
                // catches its own exceptions.
                _ = Task.Run(() => SearchWorkerTaskAsync(
                    picInfo,
                    searchTasksWaiting,
                    picInstancesScheduledForDiscoverDevices));
            }

            await searchTasksWaiting.WaitAllTasksCompletedAsync(cancellationToken);

            return picInstancesScheduledForDiscoverDevices;
        }

        private async Task PeriodicJobLoopDiscoverDevicesAsync(
            ConcurrentBag<PicInfo> picInstancesScheduledForDiscoverDevices,
            CancellationToken cancellationToken)
        {
            // Same bounded fan-out as the search phase, but no results are collected.
            var discoveryTasksWaiting = multiTaskTrackerFactory.Build(settings.MaxConcurrentConnections);

            foreach (var picInfo in picInstancesScheduledForDiscoverDevices)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                _ = await discoveryTasksWaiting.TryStartTaskAsync(cancellationToken);
                _ = Task.Run(() => DiscoveryWorkerTaskAsync(picInfo, discoveryTasksWaiting));
            }

            await discoveryTasksWaiting.WaitAllTasksCompletedAsync(cancellationToken);
        }

        private async Task SearchWorkerTaskAsync(
            PicInfo picInfo,
            IMultiTaskTracker tasksWaiting,
            ConcurrentBag<PicInfo> picInstancesScheduledForDiscoverDevices)
        {
            try
            {
                try
                {
                    // The request carries the API definition id as ApiId and the connection's IP
                    // address as the instance id.
                    var messageToProcess = new InputNG("SearchNewDevices")
                    {
                        ApiId = picInfo.ProtocolDefinition.Id,
                        ApiInstanceId = picInfo.Settings.ApiIpAddress
                    };

                    var searchCompleteInfo = await picMessagesSender.SendPicDevicesSearchMessageAsync(
                        messageToProcess,
                        picInfo.ProtocolDefinition);

                    Log.Debug($"Device search is executed for {picInfo.Settings?.ApiIpAddress}, protocol = {picInfo.ProtocolDefinition?.Id}. Result = {searchCompleteInfo.MessageId}");

                    // Exact, case-sensitive comparison, so only the literal Success schedules this
                    // instance for discovery.
                    if (searchCompleteInfo.MessageId == "Success")
                    {
                        picInstancesScheduledForDiscoverDevices.Add(picInfo);
                    }

                    // Counted for every send that completes, whether or not the result was
                    // Success.
                    telemetryService.SignalPicJobSearchTriggered();
                }
                catch (Exception ex)
                {
                    telemetryService.SignalPicJobFailure();
                    Log.Error($"Failed to trigger device search for {picInfo.Settings?.ApiIpAddress}, protocol = {picInfo.ProtocolDefinition?.Id}", ex);
                }
            }
            finally
            {
                // In finally, so every TryStartTaskAsync is matched by a CompleteTask even when
                // the send throws.
                tasksWaiting.CompleteTask();
            }
        }

        /// <summary>
        /// Sends the discovery request for one instance; the result is only logged and counted, and
        /// the tracker is released in finally.
        /// </summary>
        private async Task DiscoveryWorkerTaskAsync(PicInfo picInfo, IMultiTaskTracker tasksWaiting)
        {
            try
            {
                try
                {
                    var messageToProcess = new InputNG("SearchNewDevices")
                    {
                        ApiId = picInfo.ProtocolDefinition.Id,
                        ApiInstanceId = picInfo.Settings.ApiIpAddress
                    };

                    var discoveryCompleteInfo = await picMessagesSender.SendPicDevicesDiscoveryMessageAsync(
                        messageToProcess,
                        picInfo.ProtocolDefinition);

                    Log.Debug($"Device discovery is executed for {picInfo.Settings?.ApiIpAddress}, protocol = {picInfo.ProtocolDefinition?.Id}. Result = {discoveryCompleteInfo.MessageId}");

                    telemetryService.SignalPicJobDiscoveryTriggered();
                }
                catch (Exception ex)
                {
                    telemetryService.SignalPicJobFailure();
                    Log.Error($"Failed to trigger device discovery for {picInfo.Settings?.ApiIpAddress}, protocol = {picInfo.ProtocolDefinition?.Id}", ex);
                }
            }
            finally
            {
                tasksWaiting.CompleteTask();
            }
        }

        private bool CheckSystemOverloaded()
        {
            return false;
        }

        /// <summary>
        /// Lazily yields one PicInfo per active connection setting of each accepted API. Settings
        /// are fetched per API as enumeration advances, so the fetches interleave with worker
        /// launches.
        /// </summary>
        private IEnumerable<PicInfo> GetAllPicInstances()
        {
            foreach (var apiDefinition in existingProtocolsToProcess.Values)
            {
                var settingsOfActiveConnections = restStateObject.GetAllSettingsForApi(apiDefinition.Id);

                // This loop variable shadows the settings field.
                foreach (var settings in settingsOfActiveConnections)
                {
                    yield return new PicInfo(settings, apiDefinition);
                }
            }
        }

        private bool ApiDefinitionFilter(string apiId) => protocolsToProcess.Contains(apiId);

        /// <summary>
        /// A null argument leaves its flag unchanged; for example, SetConnectionPresent passes
        /// (null, true, null). The loop runs only while all three flags are true.
        /// </summary>
        private void TryChangeState(bool? canBeStarted, bool? connectionPresent, bool? picApiRegistered)
        {
            if (deactivated)
            {
                return;
            }

            var logMessage = false;
            // Shadows the field so the new state can be logged after the lock is released.
            var running = false;

            lock (synObj)
            {
                if (canBeStarted.HasValue)
                {
                    this.canBeStarted = canBeStarted.Value;
                }

                if (picApiRegistered.HasValue)
                {
                    this.picApiRegistered = picApiRegistered.Value;
                }

                if (connectionPresent.HasValue)
                {
                    connectionSet = connectionPresent.Value;
                }

                // Example: with the connection present and the job startable but no API
                // registered, this is false and nothing starts.
                var shouldBeRunning = connectionSet && this.canBeStarted && this.picApiRegistered;

                if (this.running && !shouldBeRunning)
                {
                    this.running = false;
                    running = this.running;
                    logMessage = true;

                    // Cancels before disposing the timer. The fields are nulled so that the next
                    // start builds a fresh source and timer.
                    cts.Cancel();
                    cts = null;

                    timer.Dispose();
                    timer = null;
                }

                if (!this.running && shouldBeRunning)
                {
                    this.running = true;
                    running = this.running;
                    logMessage = true;

                    cts = new CancellationTokenSource();

                    var jobPeriodSec = GetJobPeriodSec();
                    // Ticks follow the injected TimeProvider, as does the discovery delay.
                    timer = new PeriodicTimer(TimeSpan.FromSeconds(jobPeriodSec), timeProvider);
                    // The loop is started on the thread pool and not awaited; it ends through cts
                    // or timer disposal.
                    _ = Task.Run(() => PeriodicJobLoopAsync(timer, cts.Token));
                }
            }

            if (logMessage)
            {
                // Shows only the arguments of this call, with "-" for those passed as null.
                Log.Debug($"Pic periodic job state is changed. Running state = {running} (can be started = {canBeStarted?.ToString() ?? "-"}, " +
                    $"connection is present = {connectionPresent?.ToString() ?? "-"})");
            }
        }

        /// <summary>
        /// Example: JobPeriodSec 60 gives 300, while the default 3600 stays 3600; with Debug true,
        /// 60 stays 60.
        /// </summary>
        private int GetJobPeriodSec()
        {
            if (settings.Debug.GetValueOrDefault())
            {
                return settings.JobPeriodSec;
            }

            return Math.Max(settings.JobPeriodSec, MinAllowedJobPeriodSec);
        }

        /// <summary>
        /// Logger named after the declaring type.
        /// </summary>
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Pairs one connection's settings with the API definition it belongs to.
        /// </summary>
        private record struct PicInfo(RestSettings Settings, RestAPI ProtocolDefinition);
    }
}
