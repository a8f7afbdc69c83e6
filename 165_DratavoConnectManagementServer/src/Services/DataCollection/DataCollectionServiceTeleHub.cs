/*
 * Telemetry hub for the data-collection service. On activation it creates the queue-length,
 * insertion-time, failure and drop counters plus an activity source, and it exposes small methods
 * the service calls for each event. Every method dereferences these with !, so they work only
 * after OnActivate has run.
 */
using System.Diagnostics;

using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection;

public class DataCollectionServiceTeleHub : TelemetryHub
{
    public const string TracingSyncActivityName = "DbSync";
    /// <summary>
    /// These tag names match the literals DataCollectionService sets on the DbSync trace.
    /// </summary>
    public const string TracingItemsSyncedTagName = "SyncedItems";
    public const string TracingItemsLeftInQueueTagName = "ItemsLeftInQueue";
    public const string HubId = "DataCollection";

    private ICounterMetricTracker? queueLength;
    private ICounterMetricTracker? insertionTimeMs;
    private ICounterMetricTracker? drops;
    private ICounterMetricTracker? failures;
    private ActivitySource? activitySource;

    public override string Id => HubId;
    public override bool TracesSource => true;

    protected override void OnActivate()
    {
        activitySource = new ActivitySource(HubId);
        // UpDown lets the count fall as well as rise, following EnqueueItem and DequeuedItem.
        queueLength = BuildSimpleCounterMetric("QueuedLength", MetricsTypes.UpDown);
        insertionTimeMs = BuildSimpleCounterMetric("InsertionTimeMs", MetricsTypes.IncrementalCounter);
        failures = BuildSimpleCounterMetric("Failures", MetricsTypes.IncrementalCounter);
        drops = BuildSimpleCounterMetric("Drops", MetricsTypes.IncrementalCounter);
    }

    public void EnqueueItem()
    {
        queueLength!.Increment();
    }

    public void DequeuedItem()
    {
        queueLength!.Decrement();
    }

    public void CountFailures()
    {
        failures!.Increment();
    }

    public void CountDrops()
    {
        drops!.Increment();
    }

    public ITelemetryStopwatch StartInsertion()
    {
        return new TelemetryStopwatch(insertionTimeMs!);
    }

    public ITracingActivity StartInsertionTraces()
    {
        // CreateActivity returns null when nothing listens to the source; the wrapper is returned
        // anyway, holding the null activity.
        var activity = activitySource!.CreateActivity(TracingSyncActivityName, ActivityKind.Internal);
        activity?.Start();
        return new TracingActivity(activity);
    }
}
