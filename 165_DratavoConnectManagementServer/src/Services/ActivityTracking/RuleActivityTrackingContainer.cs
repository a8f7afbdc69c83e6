/*
 * Tracks one rule activity that may be shared by several overlapping aggregated runs. It counts
 * runs as they join and finish, records the targeted devices, the known actions and one result per
 * action and device pair, and forwards each execution start and completion to the
 * IActivityContext. Full completion is reported only once the aggregation period has expired and
 * no counted run remains. Locked methods guard the shared state with ContainerSyncObj. The methods
 * named ThreadNotSafe take no lock, so using them together with the locked methods relies on the
 * caller holding that public object. Dispose clears everything, disposes the action containers and
 * closes the tracing activity.
 */
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    internal class RuleActivityTrackingContainer : IDisposable
    {
        /// <summary>
        /// Ever-increasing id handed to each joining run; it starts at 0, so the first run gets id
        /// 1.
        /// </summary>
        private int currentAggregatedRunId;
        /// <summary>
        /// Runs that joined but are not yet reported completed: raised by the start and reuse
        /// methods, lowered in AggregationCanCompletedActivity.
        /// </summary>
        private int knownAggregatedRuns;
        /// <summary>
        /// Set only by AggregationTimerIsExpiredCanCompletedActivity and never reset here, so once
        /// true it stays true.
        /// </summary>
        private bool aggregationPeriodExpired;
        private bool properlyInitialized;
        private bool knownExceptionExists;
        private string knownExceptionMessage;
        private ActivityTrackingResultCode knownResultCode = ActivityTrackingResultCode.Unknown;

        /// <summary>
        /// Written only by CompleteExecution; Dispose adds it as a tag on the tracing activity.
        /// </summary>
        private DateTimeOffset lastExecutionCompleteTime;
        private ITracingActivity activityTracing;

        public IActivityContext Context { get; }

        //Has no real meaning, it used for metrics logging and report only
        public bool Aggregatable { get; }
        public string AggregationKey { get; }

        /// <summary>
        /// Public so callers of the ThreadNotSafe members can lock on the same object the locked
        /// members use.
        /// </summary>
        public object ContainerSyncObj { get; } = new object();

        /// <summary>
        /// Keyed by the deviceId passed to AddDevice, while the lost set holds activityTarget.Id
        /// and StartExecution removes deviceTrackingId from it.
        /// </summary>
        private Dictionary<int, IActivityTarget> knownDevices = new Dictionary<int, IActivityTarget>();
        //By default all devices considered as lost if no more info available on it, after reach complete code flow we can decrease it
        private HashSet<int> lostDevicesTargetIds = new HashSet<int>();
        //<Key, ActivityAction>
        private Dictionary<string, ActivityActionInfoContainer> knownActionsByKey = new Dictionary<string, ActivityActionInfoContainer>();
        //<Id, ActivityAction>
        private Dictionary<int, ActivityActionInfoContainer> knownActionsById = new Dictionary<int, ActivityActionInfoContainer>();
        /// <summary>
        /// One entry per action and device pair, holding its result state and its start time in
        /// stopwatch milliseconds.
        /// </summary>
        private Dictionary<ActionPerDeviceResultKey, ActionPerDeviceInfo> actionPerDeviceResults = new Dictionary<ActionPerDeviceResultKey, ActionPerDeviceInfo>();
        /// <summary>
        /// Started at construction; its elapsed milliseconds serve as relative timestamps for
        /// execution durations.
        /// </summary>
        private Stopwatch executionsStopwatch = Stopwatch.StartNew();

        public RuleActivityTrackingContainer(IActivityContext context, string aggregationKey, ITracingActivity activityTracing)
        {
            Context = context;
            // Only a null key makes the container non-aggregatable; an empty string still counts
            // as aggregatable.
            Aggregatable = aggregationKey != null;
            AggregationKey = aggregationKey;
            this.activityTracing = activityTracing;
        }

        public void SetInitialized()
        {
            lock (ContainerSyncObj)
            {
                properlyInitialized = true;
            }
        }

        public bool CheckInitialized(out string exceptionMessage)
        {
            lock (ContainerSyncObj)
            {
                // The message is returned whether or not initialization happened; it is the last
                // one recorded by AggregationCanCompletedActivity, or null if none was.
                exceptionMessage = knownExceptionMessage;
                return properlyInitialized;
            }
        }

        public int CurrentAggregatedRunId()
        {
            lock (ContainerSyncObj)
            {
                return currentAggregatedRunId;
            }
        }

        //First run
        public int AggregationStartFirstRun()
        {
            lock (ContainerSyncObj)
            {
                // On a fresh container both counters go from 0 to 1, so this run gets id 1 and is
                // counted as active.
                knownAggregatedRuns++;
                return ++currentAggregatedRunId;
            }
        }

        // When there is only one run at same time and at the end it is tried to be reused
        public bool AggregationTryReuseActivity(out int aggregatedRunId, out int totalAggregatedRuns, out bool aggregationPeriodExpired)
        {
            lock (ContainerSyncObj)
            {
                //Previous one is completed already but new one is coming so cannot be reused (complete succeeded already)
                if (knownAggregatedRuns == 0 && this.aggregationPeriodExpired)
                {
                    // Refused only when every counted run has completed and the timer has already
                    // expired, so full completion may already have been reported; the caller gets
                    // -1 for both counts and false.
                    aggregatedRunId = -1;
                    totalAggregatedRuns = -1;
                    aggregationPeriodExpired = false;
                    return false;
                }

                // Otherwise the run joins, for example with one active run and ids at 1, both
                // counters become 2 and the new run gets id 2.
                knownAggregatedRuns++;
                aggregatedRunId = ++currentAggregatedRunId;
                totalAggregatedRuns = knownAggregatedRuns;
                // Passed out so the caller knows the run joined after the period expired.
                aggregationPeriodExpired = this.aggregationPeriodExpired;                
                return true;
            }
        }

        public bool AggregationTimerIsExpiredCanCompletedActivity(out int totalAggregatedRuns, Action handler)
        {
            lock (ContainerSyncObj)
            {
                // Setting the flag first means the next AggregationCanCompletedActivity call that
                // lowers the run count to 0 reports full completion.
                aggregationPeriodExpired = true;                
                // The flag was just set, so this reduces to knownAggregatedRuns <= 0.
                bool fullComplete = knownAggregatedRuns <= 0 && aggregationPeriodExpired;
                totalAggregatedRuns = knownAggregatedRuns;
                // The handler runs while the lock is held and after the flag is set; calls back
                // into this container from it succeed because Monitor locks are reentrant on the
                // same thread.
                handler();                
                return fullComplete;
            }
        }

        public AggregatedRuleCompletionResult AggregationCanCompletedActivity(
            ActivityCompletionCheckReason reason, 
            bool exceptionHappened, string exceptionMessage, out int totalAggregatedRuns, out bool aggregationPeriodExpired)
        {
            lock (ContainerSyncObj)
            {
                // Only these two reasons lower the count; any other reason just re-checks the
                // state. Example: two runs with the period expired, the first completion leaves 1
                // and is not full, the second leaves 0 and is full.
                if (reason == ActivityCompletionCheckReason.ActivityCompleted 
                    || reason == ActivityCompletionCheckReason.ActivityFullyRegisteredAndAlreadyCompleted)
                {
                    knownAggregatedRuns--;
                }
                // Using <= 0 keeps full completion reachable even if decrements outnumber
                // increments.
                bool fullComplete = knownAggregatedRuns <= 0 && this.aggregationPeriodExpired;
                totalAggregatedRuns = knownAggregatedRuns;
                aggregationPeriodExpired = this.aggregationPeriodExpired;

                // The exception flag is sticky: once set it stays true, a later message replaces
                // the earlier one, and every later result carries it, even for runs that did not
                // fail.
                if (exceptionHappened)
                {
                    knownExceptionExists = true;
                    knownExceptionMessage = exceptionMessage;
                }
                
                return new AggregatedRuleCompletionResult(fullComplete, knownExceptionExists, knownExceptionMessage);
            }
        }

        public bool TryGetKnownDevice(int id, out IActivityTarget activityTarget)
        {
            lock (ContainerSyncObj)
            {
                return knownDevices.TryGetValue(id, out activityTarget);    
            }
        }

        public void AddDevice(int deviceId, IActivityTarget activityTarget)
        {
            lock (ContainerSyncObj)
            {
                // Every added device starts out as lost until StartExecution removes its id;
                // re-adding an existing deviceId replaces its target.
                lostDevicesTargetIds.Add(activityTarget.Id);
                knownDevices[deviceId] = activityTarget;
            }
        }

        public int GetDevicesCount()
        {
            lock (ContainerSyncObj)
            {
                // LINQ Count on a dictionary uses its Count property, so this does not enumerate.
                return knownDevices.Count();
            }
        }

        public IEnumerable<int> AllDeviceTrackingIds()
        {
            lock (ContainerSyncObj)
            {
                // Returns a copy of the keys so the caller can enumerate outside the lock.
                return new List<int>(knownDevices.Keys);
            }
        }

        public IEnumerable<IActivityTarget> AllDevicesThreadNotSafe()
        {
            // Returns live collections; enumerating them while another thread modifies them throws
            // InvalidOperationException.
            return knownDevices.Values;
        }

        public HashSet<int> LostDevicesTargetIdsThreadNotSafe()
        {
            return lostDevicesTargetIds;
        }

        public IEnumerable<IActivityAction> KnownActionsClone()
        {
            lock (ContainerSyncObj)
            {
                // The list is built inside the lock, but the action objects it holds are shared,
                // not copied.
                return new List<IActivityAction>(knownActionsByKey.Values.Select(x => x.Action));
            }
        }

        public IEnumerable<ActivityActionInfoContainer> KnownActionContainersThreadNotSafe()
        {
            return knownActionsByKey.Values;
        }

        public bool TryGetActionByKeyThreadNotSafe(string key, out ActivityActionInfoContainer actionInfoContainer)
        {
            return knownActionsByKey.TryGetValue(key, out actionInfoContainer);
        }

        public void StoreActionByKeyThreadNotSafe(ActivityActionInfoContainer actionInfoContainer)
        {
            // The same container is indexed by key and by action id; StartExecution and
            // CompleteExecution look actions up by id, so only actions stored here get their start
            // and end times updated. Re-storing a key with a new action id leaves the old id entry
            // in place.
            knownActionsByKey[actionInfoContainer.Key] = actionInfoContainer;
            knownActionsById[actionInfoContainer.Action.Id] = actionInfoContainer;
        }

        public bool TryGetActionPerDeviceResultThreadNotSafe(ActionPerDeviceResultKey key, out ActionPerDeviceInfo info)
        {
            return actionPerDeviceResults.TryGetValue(key, out info);
        }
        
        public void AddOrUpdateActionPerDeviceResult(
            ActionPerDeviceResultKey key, 
            Func<ActionPerDeviceResultKey, ActivityTrackingResultState> addHandler,
            Func<ActionPerDeviceResultKey, ActionPerDeviceInfo, ActivityTrackingResultState> updateHandler)
        {
            lock (ContainerSyncObj)
            {
                AddOrUpdateActionPerDeviceResultInternal(key, addHandler, updateHandler);
            }
        }

        /// <summary>
        /// Expects the lock to be held. A new entry records the current stopwatch milliseconds as
        /// its start, which CompleteExecution later uses for the duration; an update keeps
        /// StartedAtMs and replaces only ResultState.
        /// </summary>
        private void AddOrUpdateActionPerDeviceResultInternal(
            ActionPerDeviceResultKey key, 
            Func<ActionPerDeviceResultKey, ActivityTrackingResultState> addHandler,
            Func<ActionPerDeviceResultKey, ActionPerDeviceInfo, ActivityTrackingResultState> updateHandler)
        {
            if (actionPerDeviceResults.TryGetValue(key, out var info))
            {
                info.ResultState = updateHandler(key, info);
            }
            else
            {
                actionPerDeviceResults[key] = new ActionPerDeviceInfo(addHandler(key), executionsStopwatch.ElapsedMilliseconds);                
            }            
        }

        public IActivityExecution StartExecution(
            IActivityContext context, int actionTrackingId, int deviceTrackingId, string executionName, bool failedOnStart)
        {
            lock (ContainerSyncObj)
            {
                // A device is no longer treated as lost once any execution starts on it.
                lostDevicesTargetIds.Remove(deviceTrackingId);

                bool newDeviceForThisAction = false;
                // Both handlers yield Unknown; only the add path flags newDeviceForThisAction, so
                // the context can count a device once per action. An existing entry keeps its
                // original StartedAtMs, so a repeated start does not move the duration base.
                AddOrUpdateActionPerDeviceResultInternal(
                    new ActionPerDeviceResultKey(actionTrackingId, deviceTrackingId),
                    key =>
                    {
                        newDeviceForThisAction = true;
                        return ActivityTrackingResultState.Unknown;
                    },
                    (key, info) =>
                    {
                        return ActivityTrackingResultState.Unknown;
                    });

                // An execution that failed on start does not set the action's start time.
                if (!failedOnStart)
                {
                    //It can happen if actions are from cache, coming in many portions, and everything is coming in time, any conditions are met                    
                    DateTimeOffset? startActionTime = null;
                    if (knownActionsById.TryGetValue(actionTrackingId, out var actionInfoContainer))
                    {
                        startActionTime = actionInfoContainer.SetStartTimeIfRequired();
                    }
                    // The context's action StartTime is updated only when the action container
                    // returns a time.
                    if (startActionTime != null)
                    {
                        context.UpdateActivityAction(actionTrackingId, a => a.StartTime = startActionTime.Value);
                    }
                }

                // The execution is registered with the context while the lock is still held, using
                // executionName as both its name and its external id.
                return context.AddExecution(actionTrackingId, deviceTrackingId, newDeviceForThisAction, e =>
                {
                    e.Name = executionName;
                    e.Type = ActivityExecutionTypes.DeviceAction;
                    e.ExternalIdText = executionName;
                    e.ExternalType = ExternalObjectTypes.Rule;
                });
            }
        }

        public void CompleteExecution(
            IActivityContext context,
            int actionTrackingId,
            int deviceTrackingId,
            int executionTrackingId,
            ActivityTrackingResultState actionPerTargetResult,
            ActivityTrackingResultState executionResult,
            string executionResultDescription,
            ActivityTrackingResultCode resultCode, 
            bool failedOnStart)
        {
            lock (ContainerSyncObj)
            {
                bool newDeviceForThisAction = false;
                // Unknown codes never overwrite, so the last non-Unknown code reported wins.
                if (resultCode != ActivityTrackingResultCode.Unknown)
                {
                    //It could be just any value for now because attempts to fix this ended with more complex logic. We can improve it any time later if problems observed.
                    knownResultCode = resultCode;
                }
                ActionPerDeviceInfo perDeviceInfo = null;
                // If no entry exists, for example a completion without a recorded start, the add
                // handler creates one starting now and flags the device as new for this action.
                AddOrUpdateActionPerDeviceResultInternal(
                    new ActionPerDeviceResultKey(actionTrackingId, deviceTrackingId),
                    key =>
                    {
                        newDeviceForThisAction = true;
                        return actionPerTargetResult;
                    },
                    (key, info) =>
                    {
                        perDeviceInfo = info;
                        return actionPerTargetResult;
                    });
                // After an add, the lambdas leave perDeviceInfo null, so the newly inserted entry
                // is fetched here; it is present because the add path just stored it.
                if (perDeviceInfo == null)
                {
                    actionPerDeviceResults.TryGetValue(new ActionPerDeviceResultKey(actionTrackingId, deviceTrackingId), out perDeviceInfo);
                }

                if (!failedOnStart && knownActionsById.TryGetValue(actionTrackingId, out var actionInfoContainer))
                {
                    // Duration since the pair's start, for example started at 1200 ms and
                    // completed at 4700 ms gives 3500; for an entry created just above it is close
                    // to 0.
                    long currentMs = executionsStopwatch.ElapsedMilliseconds - perDeviceInfo.StartedAtMs;

                    actionInfoContainer.UpdateEndTimeWhenExecutionIsCompleted(currentMs);
                }

                // One timestamp is used for both the execution's EndTime and
                // lastExecutionCompleteTime.
                DateTimeOffset endTime = DateTimeOffset.UtcNow;

                context.CompleteExecution(executionTrackingId, actionTrackingId, deviceTrackingId, newDeviceForThisAction, e =>
                {
                    e.ProgressState = (short)ActivityTrackingProgressState.Completed;
                    e.ResultState = (short)executionResult;
                    e.ResultStateDescription = executionResultDescription;
                    e.EndTime = endTime;
                    e.ResultCode = (short)resultCode;
                });

                lastExecutionCompleteTime = endTime;
            }
        }

        public ActivityTrackingResultCode GetResultCode()
        {
            lock (ContainerSyncObj)
            {
                return knownResultCode;
            }
        }

        public void Dispose()
        {
            lock (ContainerSyncObj)
            {
                knownDevices.Clear();
                // Each action container is disposed once through the key map; the id map holds the
                // same objects and is only cleared.
                foreach (var info in knownActionsByKey.Values)
                {
                    info.Dispose();
                }
                knownActionsByKey.Clear();
                knownActionsById.Clear();
                actionPerDeviceResults.Clear();
                // Tags the time of the last completed execution, which is the default
                // DateTimeOffset if none completed.
                activityTracing?.AddTag("LastExecDone", lastExecutionCompleteTime);
                activityTracing?.Dispose();
            }
        }
        
        public DiagnosticReport GetDiagnosticReport()
        {
            // The report name is built outside the lock; a null AggregationKey yields just "Key_".
            DiagnosticReport report = new DiagnosticReport("Key_" + AggregationKey);
            lock (ContainerSyncObj)
            {
                report.Properties.Add(nameof(AggregationKey), AggregationKey);
                report.Properties.Add(nameof(Context.ActivityId), Context?.ActivityId);
                report.Properties.Add(nameof(Aggregatable), Aggregatable);

                report.Properties.Add(nameof(currentAggregatedRunId), currentAggregatedRunId);
                report.Properties.Add(nameof(knownAggregatedRuns), knownAggregatedRuns);
                report.Properties.Add(nameof(aggregationPeriodExpired), aggregationPeriodExpired);
                report.Properties.Add(nameof(properlyInitialized), properlyInitialized);
                report.Properties.Add(nameof(knownExceptionExists), knownExceptionExists);
                report.Properties.Add(nameof(knownExceptionMessage), knownExceptionMessage);
                report.Properties.Add(nameof(knownResultCode), knownResultCode.ToString());

                report.Properties.Add(nameof(knownDevices), knownDevices.Count());
                // Only the first 10 lost ids are listed, in hash set order.
                report.Properties.Add(nameof(lostDevicesTargetIds), string.Join(", ", lostDevicesTargetIds.Take(10)));
                report.Properties.Add("knownActions", knownActionsByKey.Count());
                // For each result state the report lists up to 10 pairs as "action:device" plus
                // the full count for that state.
                report.Properties.Add("PerDeviceResults_Failed_Ids", string.Join(", ",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Failed).Take(10).Select(x => $"{x.Key.ActionTrackingId}:{x.Key.DeviceTrackingId}")));
                report.Properties.Add("PerDeviceResults_Failed_Count",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Failed).Count());
                report.Properties.Add("PerDeviceResults_Interrupted_Ids", string.Join(", ",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Interrupted).Take(10).Select(x => $"{x.Key.ActionTrackingId}:{x.Key.DeviceTrackingId}")));
                report.Properties.Add("PerDeviceResults_Interrupted_Count",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Interrupted).Count());
                report.Properties.Add("PerDeviceResults_Skipped_Ids", string.Join(", ",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Skipped).Take(10).Select(x => $"{x.Key.ActionTrackingId}:{x.Key.DeviceTrackingId}")));
                report.Properties.Add("PerDeviceResults_Skipped_Count",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Skipped).Count());
                report.Properties.Add("PerDeviceResults_Succeeded_Ids", string.Join(", ",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Succeeded).Take(10).Select(x => $"{x.Key.ActionTrackingId}:{x.Key.DeviceTrackingId}")));
                report.Properties.Add("PerDeviceResults_Succeeded_Count",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Succeeded).Count());
                report.Properties.Add("PerDeviceResults_Unknown_Ids", string.Join(", ",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Unknown).Take(10).Select(x => $"{x.Key.ActionTrackingId}:{x.Key.DeviceTrackingId}")));
                report.Properties.Add("PerDeviceResults_Unknown_Count",
                    actionPerDeviceResults.Where(x => x.Value.ResultState == ActivityTrackingResultState.Unknown).Count());
            }                       
            return report;
        }
    }
}
