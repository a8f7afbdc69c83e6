using System.Reflection;
using Serilog;
using Serilog.Context;
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.Common.Timers;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking;
using System.Collections.Concurrent;


namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    public class RuleActivityTrackingHelper : IDisposable
    {
        /// <summary>
        /// Passed to the timer collection as its granularity argument; the expiration below is the
        /// per-key timeout given to AddItem when an aggregated activity starts.
        /// </summary>
        protected const int aggregationTimerGranularitySec = 5;
        protected const int aggregationTimerExpirationMs = 30000;

        private static readonly ILogWrapper Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType).Wrap();

        /// <summary>
        /// Live containers keyed by activity id. An entry exists from creation until
        /// DisposeActivityInternal removes it, and every public call fails for an id that is not
        /// present.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, RuleActivityTrackingContainer> ruleActivities = new();
        /// <summary>
        /// Maps an aggregation key to the activity that currently collects runs for it. A stale
        /// entry whose activity was already removed is treated as absent and is overwritten by the
        /// next registration.
        /// </summary>
        private readonly ConcurrentDictionary<string, Guid> aggregatedRuleActivityIds = new();
        /// <summary>
        /// Serializes only the creation of new aggregated activities, so two threads registering
        /// the same key cannot each start an activity.
        /// </summary>
        private readonly object createAggregatedActivitySyncObj = new();
        protected TimeoutTimersCollection<string> ruleAggregationTimers;

        private const string InitializationActionName = "Rule initialization";
        private const string FakeDeviceName = "Unknown device";

        private readonly IActivityTrackingService activityTrackingService;
        private string initiatorName;
        private ActivityInitiatorTypes initiatorType;

        /// <summary>
        /// May be null; every use goes through the null-conditional operator, so telemetry is
        /// skipped when no hub is supplied.
        /// </summary>
        private ActivityTrackingTelemetryHub teleHub;

        #region Construction and initialization

        public RuleActivityTrackingHelper(string initiatorName, ActivityInitiatorTypes initiatorType, IActivityTrackingService activityTrackingService)
        { 
            this.initiatorName = initiatorName;
            this.initiatorType = initiatorType;
            this.activityTrackingService = activityTrackingService;

            this.teleHub = activityTrackingService.TelemetryHub;

            // AggregationPeriodElapsedHandler is called by this collection with the aggregation
            // key whose timer item expired.
            ruleAggregationTimers = new TimeoutTimersCollection<string>("aggregated activities", new DefaultTimeTimerFactory(), AggregationPeriodElapsedHandler, aggregationTimerGranularitySec);
        }

        public virtual void Init()
        {
            ruleAggregationTimers.Init();
        }

        public void Dispose()
        {
            ruleAggregationTimers.Dispose();
        }
        #endregion

        /// <summary>
        /// Returns the activity context the caller must pass to every later call, together with the
        /// aggregated run id of this run within that activity.
        /// </summary>
        public RuleRegistrationResult RegisterRule(int ruleId, string ruleName, RuleType ruleType, ActionRequestFailureReasons failureReason)
        {
            int aggregatedRunId = RegisterAggregatableRule(ruleId, ruleName, ruleType, failureReason, out RuleActivityTrackingContainer container);
            return new RuleRegistrationResult(container.Context, aggregatedRunId);
        }

        /// <summary>
        /// Marks the rule as initialized; without this, completion records a failed initialization
        /// execution for every device.
        /// </summary>
        public void SetRuleInitialized(IActivityContext context)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);
            trackingContainer.SetInitialized();
        }

        /// <summary>
        /// Adds the action once per actionKey; a later call with the same key returns the existing
        /// action and ignores the new name.
        /// </summary>
        public IActivityAction AddAction(IActivityContext context, string actionName, string actionKey)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);
            return AddActionInternal(trackingContainer, actionName, actionKey);
        }

        /// <summary>
        /// The deviceId here is the external device id, while the returned target's Id is the
        /// tracking id used by ProcessFailedDevices.
        /// </summary>
        public IActivityTarget AddDevice(IActivityContext context, int deviceId, string deviceName)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);
            return AddDeviceInternal(trackingContainer, deviceId, deviceName);
        }

        /// <summary>
        /// The device must have been added with AddDevice first, since the external deviceId is
        /// mapped to its tracking id and an unknown id throws.
        /// </summary>
        public IActivityExecution StartExecution(IActivityContext context, int actionTrackingId, int deviceId, string executionName, bool failedOnStart = false)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);

            var deviceTracker = GetDeviceTracker(trackingContainer, deviceId);

            return StartExecutionInternal(trackingContainer, actionTrackingId, deviceTracker.Id, executionName, failedOnStart);
        }

        public void CompleteExecution(IActivityContext context, int executionId, int actionTrackingId, int deviceId, ActivityTrackingResultState actionPerTargetState, ActivityTrackingResultState executionResultState, string executionResultDescription, bool failedOnStart = false)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);

            var deviceTracker = GetDeviceTracker(trackingContainer, deviceId);

            CompleteExecutionInternal(trackingContainer, actionTrackingId, deviceTracker.Id, executionId,
                actionPerTargetState, executionResultState, executionResultDescription, ActivityTrackingResultCode.Unknown, failedOnStart);
        }

        /// <summary>
        /// Starts and immediately completes one execution, for results that are known without
        /// running anything.
        /// </summary>
        public IActivityExecution EmulateExecution(IActivityContext context, string executionName, int actionTrackingId, int deviceId, ActivityTrackingResultState actionPerTargetState, ActivityTrackingResultState executionResultState, string executionResultDescription, bool failedOnStart)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);

            var deviceTracker = GetDeviceTracker(trackingContainer, deviceId);
            return EmulateExecutionInternal(trackingContainer, executionName, actionTrackingId, deviceTracker.Id, actionPerTargetState, executionResultState, executionResultDescription, ActivityTrackingResultCode.Unknown, failedOnStart);
        }

        /// <summary>
        /// For an aggregatable activity this may only count this run as finished and return,
        /// leaving the activity open for other runs or the timer.
        /// </summary>
        public void CompleteActivity(IActivityContext context, bool exceptionHappened = false, string exceptionMessage = null, ActivityTrackingResultState? resultState = null)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);

            CompleteActivityInternal(ActivityCompletionCheckReason.ActivityCompleted, trackingContainer, exceptionHappened, exceptionMessage, resultState);
        }

        /// <summary>
        /// Takes device tracking ids, not external device ids, and records a failed execution for
        /// each of them under every known action.
        /// </summary>
        public void ProcessFailedDevices(IActivityContext context, IEnumerable<int> deviceTrackingIds, string executionResultDescription, ActivityTrackingResultCode resultCode = ActivityTrackingResultCode.Unknown)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);

            TrackActivityAsFailedInternal(trackingContainer, deviceTrackingIds, executionResultDescription, resultCode);
        }

        /// <summary>
        /// Records the trigger of a rule evaluation as a device and action pair with one emulated
        /// execution whose result is Succeeded or Failed according to responseResult.
        /// </summary>
        public void AddRuleEvaluationTriggerInfo(IActivityContext context, int triggerDeviceId, string triggerDeviceName,
            string triggerActionName, string triggerActionKey, string responseInfoMessage, bool responseResult)
        {
            var trackingContainer = GetActivityTrackingContainer(context.ActivityId);

            // Add device
            var trackingDevice = AddDeviceInternal(trackingContainer, triggerDeviceId, triggerDeviceName);

            // Add action
            var trackingAction = AddActionInternal(trackingContainer, triggerActionName, triggerActionKey);

            // Link device to action to be aligned with conventional rule actions
            LinkDeviceToActionIfRequiredInternal(context, trackingContainer, trackingAction.Id, trackingDevice.Id);

            var finishState = responseResult ? ActivityTrackingResultState.Succeeded : ActivityTrackingResultState.Failed;

            EmulateExecutionInternal(trackingContainer, triggerActionName, trackingAction.Id, trackingDevice.Id, finishState, finishState, responseInfoMessage,
                ActivityTrackingResultCode.Unknown, false);
        }

        /// <summary>
        /// Builds a snapshot with the key-to-activity map and one inner report for each container
        /// that is still live.
        /// </summary>
        public DiagnosticReport GetDiagnosticReport()
        {
            DiagnosticReport diagnosticReport = new DiagnosticReport("RuleActivityTracking");
            diagnosticReport.Properties["AggregatedRuleActivityIds"] = aggregatedRuleActivityIds.ToDictionary(k => k.Key, v => v.Value);
            foreach (var kv in ruleActivities)
            {
                diagnosticReport.InnerReports.Add(kv.Value.GetDiagnosticReport());
            }

            return diagnosticReport;
        }


        #region Rule start handler workers

        /// <summary>
        /// Double-checked reuse: the first lookup avoids the lock when an aggregating activity
        /// already exists, and the lookup is repeated under the lock because another thread may
        /// have created the activity in between. An activity is reused only when the container's
        /// AggregationTryReuseActivity accepts the run.
        /// </summary>
        private int RegisterAggregatableRule(int ruleId, string ruleName, RuleType ruleType, ActionRequestFailureReasons failureReason, out RuleActivityTrackingContainer container)
        {
            // The external id text is null, so for rule 42 the key is the numeric value of Rule,
            // an empty part, "42" and the failure reason name, joined by colons. Runs of the same
            // rule with different failure reasons therefore aggregate separately.
            string aggregationKey = BuildAggregationKey(ExternalObjectTypes.Rule, null, ruleId, failureReason);

            container = GetAggregatedActivityContainerByKey(aggregationKey);
            if (container != null)
            {
                if (container.AggregationTryReuseActivity(out int newAggregatedRunId, out int totalRuns, out bool aggregationPeriodIsExpired))
                {
                    Log.Debug($"Aggregation is continued for {aggregationKey} ({container.Context.ActivityId}), aggregated run id = {newAggregatedRunId}, total aggregated runs = {totalRuns}, aggregation period is expired = {aggregationPeriodIsExpired}");
                    return newAggregatedRunId;
                }
            }

            lock (createAggregatedActivitySyncObj)
            {
                // Recheck under lock
                container = GetAggregatedActivityContainerByKey(aggregationKey);
                if (container != null)
                {
                    if (container.AggregationTryReuseActivity(out int newAggregatedRunId, out int totalRuns, out bool aggregationPeriodIsExpired))
                    {
                        Log.Debug($"Aggregation is continued for {aggregationKey} ({container.Context.ActivityId}), aggregated run id = {newAggregatedRunId}, total aggregated runs = {totalRuns}, aggregation period is expired = {aggregationPeriodIsExpired} (recheck)");
                        return newAggregatedRunId;
                    }
                }

                // Start new aggregatable activity
                CreateAndInitializeActivity(ruleId, ruleName, ruleType, aggregationKey, out container);
                int currentRunId = container.AggregationStartFirstRun();

                Log.Debug($"Aggregation is started for {aggregationKey} ({container.Context.ActivityId}) aggregated run id = {currentRunId}");

                // The timer item is added before the key is mapped, and both happen inside the
                // lock, so a competing registration sees either no mapping or a complete one.
                ruleAggregationTimers.AddItem(aggregationKey, aggregationTimerExpirationMs);
                aggregatedRuleActivityIds[aggregationKey] = container.Context.ActivityId;

                return currentRunId;
            }
        }

        /// <summary>
        /// Creates the activity, stores its container under the activity id and starts telemetry
        /// for it. The key built in this file is never null, so activities created here are always
        /// marked aggregatable.
        /// </summary>
        private int CreateAndInitializeActivity(int ruleId, string ruleName, RuleType ruleType, string aggregationKey, out RuleActivityTrackingContainer container)
        {
            var activityContext = activityTrackingService.CreateActivity();

            var activity = activityContext.Initialize(initiator =>
            {
                // Fill initiator
                initiator.Name = initiatorName;
                initiator.Type = ActivityInitiatorTypes.ActionWorkflowService;
            },
            activity =>
            {
                activity.Name = ruleName;
                activity.Type = ActivityTypes.Rule;
                activity.Aggregatable = aggregationKey != null;
                activity.ExternalId = ruleId;
                activity.ExternalType = ExternalObjectTypes.Rule;
            });

            // Null when there is no telemetry hub; the container is created with that null value.
            var teleActivity = teleHub?.StartRuleActivity(ruleId, ruleName, activity.Id);

            container = new RuleActivityTrackingContainer(activityContext, aggregationKey, teleActivity);
            // Stored before any caller can see the context, so public calls made with it can find
            // the container.
            ruleActivities[activity.Id] = container;

            Log.Debug($"Rule tracking: rule registered (aid:{activityContext.ActivityId}), name: {ruleName} (id: {ruleId})");


            int newAggregatedRunId = container.CurrentAggregatedRunId();
            return newAggregatedRunId;
        }

        #endregion

        #region Activity execution tracking

        private IActivityExecution StartExecutionInternal(RuleActivityTrackingContainer trackingContainer, int actionTrackingId, int deviceTrackingId, string executionName, bool failedOnStart)
        {
            // Returns the execution whose Id must be passed to CompleteExecution for the same
            // action and device pair.
            var execution = trackingContainer.StartExecution(trackingContainer.Context, actionTrackingId, deviceTrackingId, executionName, failedOnStart);
            Log.Debug($"Rule tracking: execution started (aid:{execution.ActivityId} aaid:{execution.ActivityActionId} atid:{execution.ActivityTargetId} aeid:{execution.Id}) name:{executionName}");
            return execution;
        }

        private void CompleteExecutionInternal(RuleActivityTrackingContainer trackingContainer, int actionTrackingId, int deviceTrackingId, int executionTrackingId,
            ActivityTrackingResultState actionPerTargetResult, ActivityTrackingResultState executionResult,
            string executionResultDescription, ActivityTrackingResultCode resultCode, bool failedOnStart)
        {
            trackingContainer.CompleteExecution(trackingContainer.Context, actionTrackingId, deviceTrackingId, executionTrackingId,
                actionPerTargetResult, executionResult, executionResultDescription, resultCode, failedOnStart);

            Log.Debug($"Rule tracking: execution completed (aid:{trackingContainer.Context.ActivityId}" +
                $" aaid:{actionTrackingId} atid:{deviceTrackingId} aeid:{executionTrackingId}), result: {executionResult}");
        }

        /// <summary>
        /// The completion uses the Id of the execution just started, so the pair is always closed
        /// by this call.
        /// </summary>
        private IActivityExecution EmulateExecutionInternal(RuleActivityTrackingContainer trackingContainer, string executionName, int actionTrackingId, int deviceTrackingId,
            ActivityTrackingResultState actionPerTargetState, ActivityTrackingResultState executionResultState, string executionResultDescription, ActivityTrackingResultCode resultCode, bool failedOnStart)
        {
            var execution = StartExecutionInternal(trackingContainer, actionTrackingId, deviceTrackingId, executionName, failedOnStart);
            CompleteExecutionInternal(trackingContainer, actionTrackingId, deviceTrackingId, execution.Id,
                actionPerTargetState, executionResultState, executionResultDescription, resultCode, failedOnStart);

            return execution;
        }

        /// <summary>
        /// Completes an activity and removes it from ruleActivities. For aggregatable activities
        /// the container first decides whether completion is allowed and returns a known exception
        /// from earlier runs, which is used when the caller reported none.
        /// </summary>
        private void CompleteActivityInternal(ActivityCompletionCheckReason reason, RuleActivityTrackingContainer trackingContainer, bool exceptionHappened, string exceptionMessage, ActivityTrackingResultState? resultState = null)
        {
            var context = trackingContainer.Context;

            if (trackingContainer.Aggregatable)
            {
                var completionRes = trackingContainer.AggregationCanCompletedActivity(reason, exceptionHappened,
                    exceptionMessage, out int totalRuns, out bool aggregationPeriodIsExpired);
                if (completionRes.CanComplete)
                {
                    // An exception reported by the caller takes precedence over one stored from an
                    // earlier run.
                    if (!exceptionHappened && completionRes.KnownExceptionExists)
                    {
                        exceptionHappened = true;
                        exceptionMessage = completionRes.KnownExceptionMessage;
                    }

                    Log.Debug($"Aggregation is completed ({context.ActivityId}), total aggregated runs = {totalRuns}, aggregation period is expired = {aggregationPeriodIsExpired}, check reason = {reason}");
                }
                else
                {
                    Log.Debug($"Aggregation is in progress for ({context.ActivityId}), total aggregated runs = {totalRuns}, aggregation period is expired = {aggregationPeriodIsExpired}, check reason = {reason}");
                    return;
                }
            }
            else
            {
                Log.Debug($"Non aggregated activity is completed ({context.ActivityId}), check reason = {reason}");
            }

            try
            {
                ActivityTrackingResultState activityResultState;
                string activityResultStateDescription = null;

                // Both steps run before counting, so the failed executions they emulate for
                // uninitialized and lost devices are included in the counters below.
                ProcessNotProperlyInitializedActivity(trackingContainer, "Rule initialization failed");
                ProcessLostDevicesInternal(trackingContainer, "Device was skipped");

                HashSet<int> failedDevices = new();
                DateTimeOffset completionTime = DateTimeOffset.UtcNow;

                int succeededDevicesPerRule = 0, failedDevicesPerRule = 0;
                // The ThreadNotSafe container methods are only called while this lock is held.
                lock (trackingContainer.ContainerSyncObj)
                { 
                    foreach (var actionInfoContainer in trackingContainer.KnownActionContainersThreadNotSafe())
                    {
                        var action = actionInfoContainer.Action;
                        int succeededDevicesPerAction = 0, failedDevicesPerAction = 0, skippedDevicesPerAction = 0;
                        var executedActionsCount = 0;

                        foreach (var device in trackingContainer.AllDevicesThreadNotSafe())
                        {
                            // Only devices that have a result entry for this action count as
                            // executed. Any state other than Succeeded or Skipped, including
                            // Unknown left by linking, counts as failed.
                            if (trackingContainer.TryGetActionPerDeviceResultThreadNotSafe(new ActionPerDeviceResultKey(action.Id, device.Id), out var resultInfo))
                            {
                                executedActionsCount++;
                                if (resultInfo.ResultState != ActivityTrackingResultState.Succeeded)
                                {
                                    if (resultInfo.ResultState == ActivityTrackingResultState.Skipped)
                                    {
                                        skippedDevicesPerAction++;
                                    }
                                    else
                                    {
                                        failedDevices.Add(device.Id);
                                        failedDevicesPerAction++;
                                    }
                                }
                            }
                        }

                        // With 5 executed pairs, 1 Failed and 1 Skipped, succeeded is 5 - (1 + 1)
                        // = 3, and the action is Failed because at least one device failed.
                        succeededDevicesPerAction = executedActionsCount - (failedDevicesPerAction + skippedDevicesPerAction); 

                        var actionResultState = failedDevicesPerAction > 0 ? ActivityTrackingResultState.Failed : ActivityTrackingResultState.Succeeded;

                        context.CompleteActivityAction(action.Id,
                            state =>
                            {
                                state.ProgressState = Convert.ToInt16(ActivityTrackingProgressState.Completed);
                                state.ResultState = Convert.ToInt16(actionResultState);
                                // The action's own end time is used when set; otherwise the shared
                                // completion time is used, and a missing start time is filled with
                                // the same value.
                                state.EndTime = actionInfoContainer.EndTime.HasValue ? actionInfoContainer.EndTime.Value : completionTime;
                                if (!actionInfoContainer.StartTime.HasValue)
                                {
                                    state.StartTime = completionTime;
                                }
                                state.ResultCode = Convert.ToInt16(trackingContainer.GetResultCode());
                            },
                            counters =>
                            {
                                counters.TargetsSucceededCount = succeededDevicesPerAction;
                                counters.TargetsFailedCount = failedDevicesPerAction;
                                counters.TargetsSkippedCount = skippedDevicesPerAction;
                            }
                        );

                        Log.Debug($"Rule tracking: action completed (aid:{context.ActivityId} aaid:{action.Id} aak:{actionInfoContainer.Key}), result:{actionResultState}, succeeded devices per action:{succeededDevicesPerAction}, failed devices per action:{failedDevicesPerAction}");
                    }

                    // A device that failed in several actions is counted once: with 4 devices and
                    // one device failing in two actions, failed is 1 and succeeded is 3.
                    int succeededAndFailedDevicesPerRule = trackingContainer.GetDevicesCount();
                    failedDevicesPerRule = failedDevices.Count;
                    succeededDevicesPerRule = succeededAndFailedDevicesPerRule - failedDevicesPerRule;
                }

                // An exception yields the caller's resultState, or Failed when none is given,
                // whatever the device counts; without one the rule fails if any device failed.
                activityResultState = exceptionHappened ? resultState ?? ActivityTrackingResultState.Failed
                                      : failedDevicesPerRule > 0 ? ActivityTrackingResultState.Failed
                                      : ActivityTrackingResultState.Succeeded;
                if (exceptionHappened)
                {
                    activityResultStateDescription = exceptionMessage;
                }

                context.CompleteActivity(
                    state =>
                    {
                        state.ProgressState = Convert.ToInt16(ActivityTrackingProgressState.Completed);
                        state.ResultState = Convert.ToInt16(activityResultState);
                        state.ResultStateDescription = activityResultStateDescription;
                        state.EndTime = completionTime;
                        state.ResultCode = Convert.ToInt16(trackingContainer.GetResultCode());
                    },
                    counters =>
                    {
                        counters.TargetsSucceededCount = succeededDevicesPerRule;
                        counters.TargetsFailedCount = failedDevicesPerRule;
                    });

                Log.Debug($"Rule tracking: activity completed (aid:{context.ActivityId}), result:{activityResultState}, errMessage:{activityResultStateDescription}, succeeded devices per rule:{succeededDevicesPerRule}, failed devices per rule:{failedDevicesPerRule}");
            }
            catch (Exception exc)
            {
                teleHub?.CountFailures();
                Log.Error("Failed to complete activity", exc);
                // The exception is rethrown after the failure is counted and logged, and the
                // finally block still removes the container.
                throw;
            }
            finally
            {
                // Runs whether completion succeeded or not, so later calls with this activity id
                // throw "Unknown activity id".
                DisposeActivityInternal(context.ActivityId);
            }
        }

        #endregion

        #region Persistence

        /// <summary>
        /// The check and the add happen under the container lock, so concurrent calls for the same
        /// external device id create only one target.
        /// </summary>
        private IActivityTarget AddDeviceInternal(RuleActivityTrackingContainer trackingContainer, int deviceId, string deviceName)
        {
            var context = trackingContainer.Context;

            lock (trackingContainer.ContainerSyncObj)
            {
                if (trackingContainer.TryGetKnownDevice(deviceId, out var device))
                {
                    // There is already device tracker in context
                    return device;
                }

                device = context.AddTarget(target =>
                {
                    target.Type = ActivityTargetTypes.Device;
                    target.Name = deviceName;
                    target.ExternalType = ExternalObjectTypes.Device;
                    target.ExternalId = deviceId;
                });

                trackingContainer.AddDevice(deviceId, device);

                Log.Debug($"Rule tracking: device added (aid:{context.ActivityId} atid:{device.Id}), name: {deviceName}, device id: {deviceId})");
                return device;
            }
        }

        private IActivityAction AddActionInternal(RuleActivityTrackingContainer trackingContainer, string actionName, string actionKey)
        {
            var context = trackingContainer.Context;

            ActivityActionInfoContainer containter;
            lock (trackingContainer.ContainerSyncObj)
            {
                // Lookup and store happen under the same lock, so one action key maps to exactly
                // one tracking action, and telemetry for the action starts only when it is
                // created.
                if (!trackingContainer.TryGetActionByKeyThreadNotSafe(actionKey, out containter))
                {
                    var action = context.AddAction(action =>
                    {
                        action.Type = ActivityActionTypes.Action;
                        action.Name = actionName;
                        action.ExternalType = ExternalObjectTypes.Action;
                        action.ExternalIdText = actionName;
                    });

                    containter = new ActivityActionInfoContainer(actionKey, action, teleHub?.StartRuleActivityAction(actionName, actionKey, action.Id, context.ActivityId));
                    trackingContainer.StoreActionByKeyThreadNotSafe(containter);

                    Log.Debug($"Rule tracking: action added (aid:{context.ActivityId} aaid:{action.Id} aak:{actionKey}), name: {actionName}");
                }
            }

            return containter.Action;
        }

        /// <summary>
        /// The pair gets an Unknown result entry when it is new, and the target is linked to the
        /// action only then; an existing pair keeps its current result state.
        /// </summary>
        private void LinkDeviceToActionIfRequiredInternal(IActivityContext context, RuleActivityTrackingContainer trackingContainer, int actionTrackingId, int deviceTrackingId)
        {
            bool newDeviceForThisAction = false;

            trackingContainer.AddOrUpdateActionPerDeviceResult(new ActionPerDeviceResultKey(actionTrackingId, deviceTrackingId), key =>
            {
                // New per device action - add it!
                newDeviceForThisAction = true;
                return ActivityTrackingResultState.Unknown;
            }, (key, info) =>
            {
                // Already processed pair action=device - nothing to do
                return info.ResultState;
            });


            if (newDeviceForThisAction)
            {
                context.LinkTargetToAction(actionTrackingId, deviceTrackingId);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Throws when the id is unknown, including after the activity was completed and removed.
        /// </summary>
        private RuleActivityTrackingContainer GetActivityTrackingContainer(Guid activityTrackingId)
        {
            RuleActivityTrackingContainer trackerContainer;

            if (!ruleActivities.TryGetValue(activityTrackingId, out trackerContainer))
            {
                string message = $"Unknown activity id: {activityTrackingId}";
                Log.Error(message);
                throw new Exception(message);
            }

            return trackerContainer;
        }

        private IActivityTarget GetDeviceTracker(RuleActivityTrackingContainer trackingContainer, int deviceId)
        {
            // The lookup uses the external device id given to AddDeviceInternal, or -1 for the
            // placeholder device.
            if (!trackingContainer.TryGetKnownDevice(deviceId, out var deviceSqlTracking))
            {
                throw new Exception($"Unknown device id: {deviceId}");
            }

            return deviceSqlTracking;
        }

        private void DisposeActivityInternal(Guid activityTrackingId)
        {
            // Removal and disposal happen at most once per id, because only the caller that
            // removes the entry disposes it.
            if (ruleActivities.TryRemove(activityTrackingId, out var container))
            {
                teleHub?.RuleActivityCacheCleared();
                container.Dispose();
            }
        }

        private string BuildAggregationKey(ExternalObjectTypes externalType, string externalIdText, long? ExternalId, ActionRequestFailureReasons failureReason)
        {
            string externalIdTextPart = ExternalId != null ? ExternalId.ToString() : "";
            return $"{((short)externalType)}:{externalIdText ?? ""}:{externalIdTextPart}:{failureReason.ToString()}";
        }

        /// <summary>
        /// Returns null when the key has no mapping or its activity has already been removed, in
        /// which case registration starts a new activity.
        /// </summary>
        private RuleActivityTrackingContainer GetAggregatedActivityContainerByKey(string key)
        {
            if (!aggregatedRuleActivityIds.TryGetValue(key, out Guid activityId)) return null;
            if (!ruleActivities.TryGetValue(activityId, out var container)) return null;

            return container;
        }

        /// <summary>
        /// Called by the timer collection when the aggregation period for the key ends. Exceptions
        /// are logged and not rethrown, including an unknown key or an activity that was already
        /// completed.
        /// </summary>
        protected void AggregationPeriodElapsedHandler(string aggregationKey)
        {
            try
            {
                if (!aggregatedRuleActivityIds.TryGetValue(aggregationKey, out Guid activityId))
                {
                    throw new Exception("unknown aggregation key: " + (aggregationKey ?? "?"));
                }

                var container = GetActivityTrackingContainer(activityId);
                // The callback removes the key mapping, so registrations that arrive later start a
                // new aggregated activity.
                bool completionIsRequired = container.AggregationTimerIsExpiredCanCompletedActivity(out int totalRuns, () =>
                {
                    aggregatedRuleActivityIds.TryRemove(aggregationKey, out Guid _activityId);
                });

                Log.Debug($"Aggregation period is elapsed for {aggregationKey} ({activityId}). Activity will be completed = {completionIsRequired}, total aggregated runs = {totalRuns}");

                if (completionIsRequired)
                {
                    // No exception is passed, so the result depends on device results and any
                    // known exception the container reports.
                    CompleteActivityInternal(ActivityCompletionCheckReason.AggregationTimerElapsed, container, false, null);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to handle end of aggregation period", e);
            }
        }

        /// <summary>
        /// For a rule that was never marked initialized, records a failed Rule initialization
        /// execution for every device, so the failure shows up in the counters.
        /// </summary>
        private void ProcessNotProperlyInitializedActivity(RuleActivityTrackingContainer trackingContainer, string executionResultDescription)
        {
            var initialized = trackingContainer.CheckInitialized(out var initNotSafeReason);
            if (!initialized)
            {
                // Not initialized, but was closed. Tell about error and create tracker.
                var action = AddActionInternal(trackingContainer, InitializationActionName, InitializationActionName);
                var deviceIds = trackingContainer.AllDeviceTrackingIds();
                if (!deviceIds.Any())
                {
                    // No devices. Create fake device
                    var fakeDevice = trackingContainer.Context.AddTarget(target =>
                    {
                        target.Type = ActivityTargetTypes.Unknown;
                        target.Name = FakeDeviceName;
                    });
                    // The placeholder target is registered under external id -1 so it is counted
                    // among the rule's devices and gets one failed execution.
                    trackingContainer.AddDevice(-1, fakeDevice);
                    deviceIds = new[] { fakeDevice.Id };
                }

                // With a reason such as "timeout" the description becomes "Rule initialization
                // failed; timeout"; with no reason it stays unchanged.
                executionResultDescription = string.IsNullOrEmpty(initNotSafeReason) ? executionResultDescription : executionResultDescription + "; " + initNotSafeReason;
                foreach (var deviceId in deviceIds)
                {
                    EmulateExecutionInternal(trackingContainer, InitializationActionName, action.Id, deviceId, ActivityTrackingResultState.Failed,
                        ActivityTrackingResultState.Failed, executionResultDescription, ActivityTrackingResultCode.Unknown, true);
                }
            }
        }

        /// <summary>
        /// Records a failed "Device was skipped" execution under every known action for each device
        /// id returned by LostDevicesTargetIdsThreadNotSafe.
        /// </summary>
        private void ProcessLostDevicesInternal(RuleActivityTrackingContainer trackingContainer, string executionResultDescription)
        {
            var lostTargetIdsCopy = trackingContainer.LostDevicesTargetIdsThreadNotSafe();
            TrackActivityAsFailedInternal(trackingContainer, lostTargetIdsCopy, executionResultDescription, ActivityTrackingResultCode.Unknown);
        }

        /// <summary>
        /// Does nothing when there are no devices or no actions; otherwise it emulates one failed
        /// execution per action and device, so 2 actions and 3 devices give 6 executions, all
        /// marked as failed on start.
        /// </summary>
        private void TrackActivityAsFailedInternal(RuleActivityTrackingContainer trackingContainer, IEnumerable<int> devicesTrackingIds, string executionResultDescription, ActivityTrackingResultCode resultCode)
        {
            if (!devicesTrackingIds.Any())
            {
                return;
            }

            var actionsCopy = trackingContainer.KnownActionsClone();
            if (actionsCopy.Count() == 0)
            {
                return;
            }

            foreach (var action in actionsCopy)
            {

                foreach (var deviceTrackingId in devicesTrackingIds)
                {
                    EmulateExecutionInternal(trackingContainer, action.Name, action.Id, deviceTrackingId, ActivityTrackingResultState.Failed,
                        ActivityTrackingResultState.Failed, executionResultDescription, resultCode, true);
                }
            }
        }

        #endregion
    }
}
