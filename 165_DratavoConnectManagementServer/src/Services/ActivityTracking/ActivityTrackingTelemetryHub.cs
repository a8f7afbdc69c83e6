/*
 * Tracing span names and tag keys for activity tracking live here, and once the hub is activated
 * it also owns an ActivitySource and a set of metrics. Each field is assigned only in OnActivate,
 * so every other method needs that to have run first. Paired methods move the gauges up and down:
 * queued/dequeued for the sync queue length, cached/cleared for cached activities, callback
 * created/processed, and StartRuleActivity with RuleActivityCacheCleared for rule activities. A
 * gauge stays accurate only if each increment is matched by its decrement.
 */
using System.Diagnostics;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

public class ActivityTrackingTelemetryHub : TelemetryHub
{
    /// <summary>
    /// Name of the zero-length marker span emitted when a rule starts, separate from the
    /// ActivityRun span that lasts for the rule's run.
    /// </summary>
    public const string TracingActivityStartedName = "ActivityStarted";

    public const string TracingActivityName = "ActivityRun";
    public const string TracingActivitySyncName = "ActivitySync";
    public const string TracingActivityActionRunName = "ActivityActionRun";

    public const string TracingRuleIdTag = "RuleId";
    public const string TracingRuleNameTag = "RuleName";
    public const string TracingActionKeyTag = "ActionKey";
    public const string TracingActionNameTag = "ActionName";
    public const string TracingTrackingIdTag = "TrackId";
    public const string TracingParentTrackIdTag = "ParentTrackId";
    public const string TracingTrackingNumberTag = "TrackNumber";
    public const string TracingTrackingIdsTag = "TrackIds";
    public const string TracingLastExecutionTag = "LastExecDone";
    public const string TracingItemsSyncedTagName = "SyncedItems";
    public const string TracingAggregatedTimeSpentMsTagName = "AggregatedTimeSpentMs";
    public const string TracingExecutionsCountTag = "ExecutionsCount";

    public const string HubId = "ActivityTracking";

    public override string Id { get => HubId; }
    public override bool TracesSource => true;


    private ICounterMetricTracker dbSyncQueueLength;
    private ICounterMetricTracker dbSyncTimeMs;
    private ICounterMetricTracker dbSyncWaitTimeMs;
    private ICounterMetricTracker dbSyncCount;
    private ICounterMetricTracker dbItemDropped;
    private ICounterMetricTracker failures;
    private ICounterMetricTracker cachedActivities;
    private ICounterMetricTracker cachedRulesActivities;
    private ICounterMetricTracker callbacsRulesActivities;
    private ActivitySource activitySource;
    
    protected override void OnActivate()
    {
        // The source is named after the hub id, so a listener must subscribe to the source
        // "ActivityTracking" to receive these spans.
        activitySource = new(HubId);

        // The queue length and the three cached/callback values are gauges that move both ways;
        // the other five are incremental counters.
        dbSyncQueueLength = BuildSimpleCounterMetric("DbSyncQueueLength", MetricsTypes.Gauge);
        dbSyncWaitTimeMs = BuildSimpleCounterMetric("DbSyncWaitTimeMs", MetricsTypes.IncrementalCounter);
        dbSyncTimeMs = BuildSimpleCounterMetric("DbSyncTimeMs", MetricsTypes.IncrementalCounter);
        dbSyncCount = BuildSimpleCounterMetric("DbSyncCount", MetricsTypes.IncrementalCounter);
        dbItemDropped = BuildSimpleCounterMetric("DbSyncItemDropped", MetricsTypes.IncrementalCounter);

        failures = BuildSimpleCounterMetric("Failures", MetricsTypes.IncrementalCounter);

        cachedActivities = BuildSimpleCounterMetric("CachedActivities", MetricsTypes.Gauge);
        cachedRulesActivities = BuildSimpleCounterMetric("CachedRulesActivities", MetricsTypes.Gauge);
        callbacsRulesActivities = BuildSimpleCounterMetric("CallbacksRulesActivities", MetricsTypes.Gauge);     
    }


    public void SyncItemQueued()
    {
        dbSyncQueueLength.Increment();
    }


    public void SyncItemDropped()
    {
        dbItemDropped.Increment();
    }


    public void SyncItemDequeued()
    {
        dbSyncQueueLength.Decrement();
    }


    public void ActivityCached()
    {
        cachedActivities.Increment();
    }


    public void ActivityCacheCleared()
    {
        cachedActivities.Decrement();
    }


    public void RuleCallbackCreated()
    {
        callbacsRulesActivities.Increment();
    }


    public void RuleCallbackProcessed()
    {
        callbacsRulesActivities.Decrement();
    }


    /// <summary>
    /// Increments the rule-activity gauge, so each call needs a later RuleActivityCacheCleared.
    /// CreateActivity returns null when no listener samples the source, which is why every call
    /// uses ?.; a TracingActivity wrapping null is still returned in that case.
    /// </summary>
    public ITracingActivity? StartRuleActivity(int ruleId, string ruleName, Guid trackingId)
    {
        cachedRulesActivities.Increment();

        // The marker is started and disposed at once, which stops it, so a span carrying the rule
        // id, name and tracking id is recorded at rule start rather than when the run ends.
        Activity? ruleStarted = activitySource.CreateActivity(TracingActivityStartedName, ActivityKind.Internal);
        ruleStarted?.SetTag(TracingRuleIdTag, ruleId);
        ruleStarted?.SetTag(TracingRuleNameTag, ruleName);
        ruleStarted?.SetTag(TracingTrackingIdTag, trackingId);
        ruleStarted?.Start();
        ruleStarted?.Dispose();

        // This span is left running; it ends only through the returned wrapper.
        Activity? tracingActivity = activitySource.CreateActivity(TracingActivityName, ActivityKind.Internal);

        tracingActivity?.SetTag(TracingRuleIdTag, ruleId);
        tracingActivity?.SetTag(TracingRuleNameTag, ruleName);
        tracingActivity?.SetTag(TracingTrackingIdTag, trackingId);
        tracingActivity?.Start();
        
        return new TracingActivity(tracingActivity);
    }


    /// <summary>
    /// The int trackingId is tagged as TrackNumber, while the parent's Guid goes under
    /// ParentTrackId. Unlike StartRuleActivity, this method touches no gauge.
    /// </summary>
    public ITracingActivity? StartRuleActivityAction(string actionName, string actionKey, int trackingId, Guid parentTrackingId)
    {
        Activity? tracingActivity = activitySource.CreateActivity(TracingActivityActionRunName, ActivityKind.Internal);

        tracingActivity?.SetTag(TracingActionNameTag, actionName);
        tracingActivity?.SetTag(TracingActionKeyTag, actionKey);
        tracingActivity?.SetTag(TracingTrackingNumberTag, trackingId);
        tracingActivity?.SetTag(TracingParentTrackIdTag, parentTrackingId);
        tracingActivity?.Start();

        return new TracingActivity(tracingActivity);
    }


    public void RuleActivityCacheCleared()
    {
        cachedRulesActivities.Decrement();
    }


    public void CountFailures()
    {
        failures.Increment();
    }


    /// <summary>
    /// Counts one scheduled sync and returns a stopwatch feeding DbSyncWaitTimeMs; StartDbSync's
    /// stopwatch feeds DbSyncTimeMs instead.
    /// </summary>
    public ITelemetryStopwatch ScheduleDbSync()
    {
        dbSyncCount.Increment();
        return new TelemetryStopwatch(dbSyncWaitTimeMs);
    }


    public ITelemetryStopwatch StartDbSync()
    {
        return new TelemetryStopwatch(dbSyncTimeMs);
    }


    public ITracingActivity? StartDbSyncTracing()
    {
        // The sync span carries only its name; no tags are set.
        Activity? tracingActivity = activitySource.CreateActivity(TracingActivitySyncName, ActivityKind.Internal);

        tracingActivity?.Start();

        return new TracingActivity(tracingActivity);
    }
}
