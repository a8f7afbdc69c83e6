using Microsoft.Extensions.Options;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.TasksTools;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// Runs a periodic loop only while a connection is present, starting is allowed and at least
    /// one PIC API is registered. Each tick searches every registered instance, then, after a
    /// delay, runs discovery on the ones whose search returned "Success".
    /// </summary>
    public class PicPeriodicJob : IDisposable
    {
        // Note: the protocol ID is used in a tacky manner here without naming it properly.
        // Just for now. Later, probably a flag like "IsPicProtocol" will be included to the API definition, and the filtering will be more generic.
        private const string DefaultProtocolToProcess = "5FB6B63F-5B77-4027-A09D-632ED4215145";

        // The minimal allowed period of the discovery job to runs (if a smaller period is configured, this value still will be used).
        // This value can be ignored if the "Debub" flag is set.
        private const int MinAllowedJobPeriodSec = 300;
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly PicPeriodicJobSettings settings;

        private readonly TimeProvider timeProvider;
        private readonly IMultiTaskTrackerFactory multiTaskTrackerFactory;

        private readonly IRestStateObject restStateObject;
        private readonly IPicMessagesSender picMessagesSender;
        private readonly IPicTelemetryService telemetryService;

        /// <summary>
        /// Guards running, canBeStarted, connectionSet, picApiRegistered, cts and timer. These
        /// fields change together, so they are only changed under this lock.
        /// </summary>
        private readonly object synObj = new();

        private CancellationTokenSource? cts;
        private PeriodicTimer? timer;
        private bool running;
        private bool canBeStarted;
        private bool connectionSet;
        private bool picApiRegistered;
        private bool deactivated; // Deactivated unless the settings' Deactivated flag is "false"

        /// <summary>
        /// Ids are compared ignoring letter case, so an API id that differs only in case still
        /// passes the filter.
        /// </summary>
        private HashSet<string> protocolsToProcess;
        /// <summary>
        /// Concurrent because TryAddApiDefinitions can add entries while GetAllPicInstances is
        /// enumerating Values on the job thread.
        /// </summary>
        private ConcurrentDictionary<string, RestAPI> existingProtocolsToProcess;


        public PicPeriodicJob(IRestStateObject restStateObject, IPicMessagesSender picMessagesSender,
            TimeProvider timeProvider, IMultiTaskTrackerFactory multiTaskTrackerFactory,
            IPicTelemetryService telemetryService)
        {
            settings = restStateObject.PicPeriodicJobSettings;
            // The job runs only where the picPeriodicJob settings section sets Deactivated to
            // false. Without that section settings is null, and the job stays off.
            deactivated = settings?.Deactivated ?? true;

            this.restStateObject = restStateObject;
            this.picMessagesSender = picMessagesSender;
            this.timeProvider = timeProvider;
            this.multiTaskTrackerFactory = multiTaskTrackerFactory;
            this.telemetryService = telemetryService;

            // Currently, only EPSON PIC protocol is processed.
            // Later, it is supposed to add a flag to the API definition that informs that the certain API (protocol) is a "PIC" protocol.
            // After that the code has to be switched to a more generic behavior (process all with "IsPicProtocol" flag enabled).
            protocolsToProcess = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                DefaultProtocolToProcess
            };

            existingProtocolsToProcess = new ConcurrentDictionary<string, RestAPI>();

            // Goes through the same gate as all later calls, so the timer and loop are only ever
            // created inside TryChangeState.
            TryChangeState(canBeStarted: !deactivated, null, null);
        }

        public void Dispose()
        {
            // Clearing canBeStarted cancels the token and disposes the timer if the job is
            // running. The loop then ends through cancellation.
            TryChangeState(canBeStarted: false, null, null);
        }

        // Periodic job can be started if a connection is present
        public void SetConnectionPresent()
        {
            TryChangeState(null, connectionPresent: true, null);
        }

        public void RemoveConnection()
        {
            TryChangeState(null, connectionPresent: false, null);
        }

        public void TryAddApiDefinitions(RestAPI restAPI)
        {
            if (deactivated)
            {
                return;
            }

            // Consider only certain PIC protocol(s)
            if (ApiDefinitionFilter(restAPI.Id) && existingProtocolsToProcess.TryAdd(restAPI.Id, restAPI))
            {
                // Within this class picApiRegistered is only ever set to true, here.
                TryChangeState(null, null, picApiRegistered: true);
            }
        }

        // Main timer flow
        private async Task PeriodicJobLoopAsync(PeriodicTimer timerRef, CancellationToken cancellationToken)
        {
            telemetryService.SignalPicJobStarted();

            try
            {
                // Returns false once the timer is disposed, which ends the loop. Cancelling the
                // token throws OperationCanceledException, which the outer catch handles.
                while (await timerRef.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
                {
                    try
                    {
                        // For unexpected situation (teardown / abnormal shutdown)
                        lock (synObj)
                        {
                            // A tick that arrives after teardown is skipped. The next wait then
                            // ends the loop, because the timer is disposed or the token is
                            // cancelled.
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

                        // The search phase fully completes before discovery starts, so discovery
                        // only sees instances whose search succeeded in this cycle.
                        ConcurrentBag<PicInfo> picInstancesScheduledForDiscoverDevices = await PeriodicJobLoopSearchingAsync(cancellationToken);


                        if (cancellationToken.IsCancellationRequested)
                        {
                            continue;
                        }
                        

                        if (!picInstancesScheduledForDiscoverDevices.Any())
                        {
                            continue;
                        }

                        // Some safety delay considering the SDS worker doesn't perform an immediate syncing with printers.
                        await Task.Delay(TimeSpan.FromSeconds(settings.DiscoveryStepDelaySec), timeProvider, cancellationToken);

                        await PeriodicJobLoopDiscoverDevicesAsync(picInstancesScheduledForDiscoverDevices, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Info("Main processing logic cycle of the Pic periodic job is interrupted due to cancellation");
                        // It is normal during teardown.
                        // Just exit if the token is canceled.
                    }
                    catch (Exception exc)
                    {
                        telemetryService.SignalPicJobFailure();
                        // Any other failure is logged and the loop waits for the next tick, so one
                        // bad cycle does not stop the job.
                        Log.Error("Exception when processing a timer event", exc);
                        // For now, exceptions like network errors are not considered critical. So just continue the loop.
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Main processing logic of the Pic periodic job is stopped due to cancellation");
                // Just exit the loop
            }
        }

        private async Task<ConcurrentBag<PicInfo>> PeriodicJobLoopSearchingAsync(CancellationToken cancellationToken)
        {
            // A concurrent bag because search workers add to it from several threads at once.
            ConcurrentBag<PicInfo> result = new();
            // One tracker per phase. It caps simultaneous calls at MaxConcurrentConnections.
            IMultiTaskTracker searchTasksWaiting = multiTaskTrackerFactory.Build(settings.MaxConcurrentConnections);

            foreach (var picInfo in GetAllPicInstances())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Waits for a free slot before starting the next worker. The worker's finally
                // block releases the slot.
                await searchTasksWaiting.TryStartTaskAsync(cancellationToken);

                // Fire-and-forget. The worker catches all of its own exceptions, so none go
                // unobserved.
                _ = Task.Run(() => SearchWorkerTaskAsync(picInfo, searchTasksWaiting, result));
            }


            // Waiting until all the tasks (including those which were not scheduled yet) are finished.
            await searchTasksWaiting.WaitAllTasksCompletedAsync(cancellationToken);

            return result;
        }

        private async Task PeriodicJobLoopDiscoverDevicesAsync(ConcurrentBag<PicInfo> picInstancesScheduledForDiscoverDevices,
            CancellationToken cancellationToken)
        {
            IMultiTaskTracker discoveryTasksWaiting = multiTaskTrackerFactory.Build(settings.MaxConcurrentConnections);

            foreach (var picInfo in picInstancesScheduledForDiscoverDevices)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                await discoveryTasksWaiting.TryStartTaskAsync(cancellationToken);

                _ = Task.Run(() => DiscoveryWorkerTaskAsync(picInfo, discoveryTasksWaiting));
            }

            // Waiting until all the tasks (including those which were not scheduled yet) are finished.
            await discoveryTasksWaiting.WaitAllTasksCompletedAsync(cancellationToken);
        }

        private async Task SearchWorkerTaskAsync(PicInfo picInfo, IMultiTaskTracker tasksWaiting, ConcurrentBag<PicInfo> picInstancesScheduledForDiscoverDevices)
        {
            try
            {
                InputNG inputObject = new InputNG("SearchNewDevices") // This action in contract is pretty misleading
                {
                    ApiId = picInfo.ProtocolDefinition.Id,
                    ApiInstanceId = picInfo.Settings.ApiIpAddress,
                };

                InputNG outputObject = await picMessagesSender.SendPicDevicesSearchMessageAsync(inputObject, picInfo.ProtocolDefinition);
                
                Log.Debug($"Device search is executed for {picInfo.Settings?.ApiIpAddress}, protocol = {picInfo.ProtocolDefinition?.Id}. Result = {outputObject.MessageId}");

                // Only the exact, case-sensitive "Success" schedules discovery. Any other result
                // is still counted as a triggered search.
                if (outputObject.MessageId == "Success")
                {
                    picInstancesScheduledForDiscoverDevices.Add(picInfo);
                }

                telemetryService.SignalPicJobSearchTriggered();
            }
            catch (Exception exc)
            {
                telemetryService.SignalPicJobFailure();
                Log.Error($"Failed to trigger device search for {picInfo.Settings?.ApiIpAddress}, protocol = {picInfo.ProtocolDefinition?.Id}", exc);
            }
            finally
            {
                // Releasing in finally keeps a failing call from holding its slot. Otherwise
                // WaitAllTasksCompletedAsync would wait forever.
                tasksWaiting.CompleteTask();
            }
        }

        private async Task DiscoveryWorkerTaskAsync(PicInfo picInfo, IMultiTaskTracker tasksWaiting)
        {
            try
            {
                // Discovery uses the same action name as search. The sender method that is called
                // decides which operation runs.
                InputNG inputObject = new InputNG("SearchNewDevices")
                {
                    ApiId = picInfo.ProtocolDefinition.Id,
                    ApiInstanceId = picInfo.Settings.ApiIpAddress,
                };

                InputNG outputObject = await picMessagesSender.SendPicDevicesDiscoveryMessageAsync(inputObject, picInfo.ProtocolDefinition);

                Log.Debug($"Device discovery is executed for {picInfo.Settings?.ApiIpAddress}, protocol = {picInfo.ProtocolDefinition?.Id}. Result = {outputObject.MessageId}");

                telemetryService.SignalPicJobDiscoveryTriggered();
            }
            catch (Exception exc)
            {
                telemetryService.SignalPicJobFailure();
                Log.Error($"Failed to trigger device discovery for {picInfo.Settings?.ApiIpAddress}, protocol = {picInfo.ProtocolDefinition?.Id}", exc);
            }
            finally
            {
                tasksWaiting.CompleteTask();
            }
        }

        // For now this logic is pure placeholder / stub
        private bool CheckSystemOverloaded()
        {
            return false;
        }

        /// <summary>
        /// Lazy, and the settings are re-read on every cycle, so instances added between ticks are
        /// picked up. An API with no instances yields nothing.
        /// </summary>
        private IEnumerable<PicInfo> GetAllPicInstances()
        {
            foreach (var apiDefinition in existingProtocolsToProcess.Values)
            {
                var apiInstances = restStateObject.GetAllSettingsForApi(apiDefinition.Id);

                // This local settings hides the settings field inside the loop.
                foreach (var settings in apiInstances)
                {
                    yield return new (settings, apiDefinition);
                }
            }
        }

        private bool ApiDefinitionFilter(string apiId)
        {
            return protocolsToProcess.Contains(apiId);
        }

        // May come from different contexts - thread safety is a must
        private void TryChangeState(bool? canBeStarted, bool? connectionPresent, bool? picApiRegistered)
        {
            if (deactivated)
            {
                return;
            }

            bool logNeeded = false;
            bool runningState = false;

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
                    this.connectionSet = connectionPresent.Value;
                }

                // The job runs only while all three conditions hold.
                bool newRunningState = connectionSet && this.canBeStarted && this.picApiRegistered;

                // Stopping is handled before starting, all under the lock, so at most one loop
                // owns a live timer at a time.
                if (running && !newRunningState)
                {
                    running = false;
                    runningState = running;
                    logNeeded = true;

                    // Part of teardown
                    cts!.Cancel();
                    cts = null;

                    timer!.Dispose();
                    timer = null;
                }

                if (!running && newRunningState)
                {
                    running = true;
                    runningState = running;
                    logNeeded = true;

                    cts = new();
                    int jobPeriodSec = GetJobPeriodSec();
                    timer = new PeriodicTimer(TimeSpan.FromSeconds(jobPeriodSec), timeProvider);

                    // The loop keeps its own timer and token, so nulling or replacing the fields
                    // does not affect a loop that is already running.
                    PeriodicTimer timerRef = timer;
                    CancellationToken token = cts.Token;
                    _ = Task.Run(() => PeriodicJobLoopAsync(timerRef, token));
                }
            }

            // Logging happens outside the lock to keep the locked section short.
            if (logNeeded)
            {
                Log.Debug($"Pic periodic job state is changed. Running state = {runningState} (can be started = {canBeStarted?.ToString() ?? "-"}, connection is present = {connectionPresent?.ToString() ?? "-"})");
            }
        }

        /// <summary>
        /// Outside Debug the period is at least 300 s. For example, 60 gives 300 and 600 gives 600.
        /// A null Debug counts as false. In Debug the value is used as is, and PeriodicTimer
        /// rejects a zero or negative period.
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
        /// A record struct, so it is copied by value into each worker closure.
        /// </summary>
        private record struct PicInfo(RestSettings Settings, RestAPI ProtocolDefinition);
    }
}
