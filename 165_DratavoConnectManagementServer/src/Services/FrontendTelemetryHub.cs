/*
 * Takes in a batch of frontend metrics and feeds the values into three counters that the hub owns:
 * a message-queue gauge, a session-storage gauge and a page-visit counter. OnActivate creates the
 * counters and resets both gauges. IncomingUpdate then sorts each incoming metric by name and
 * writes it to the matching tracker. The tracker fields are set only in OnActivate, so
 * IncomingUpdate depends on that having run first. Metric names it does not know are logged at
 * debug level and skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Telemetry;
using Dratavo.Connect.Telemetry.DataStructures;

namespace Dratavo.Connect.ManagementServer.Services;

public class FrontendTelemetryHub : TelemetryHub
{
    public const string HubId = "FrontEndTelemetry";

    private const string MessageQueueSizeMetricId = "message_queue_size";
    private const string SessionStorageSizeMetricId = "session_storage_size";
    private const string PageVisitsMetricId = "page_visit";

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private ICounterMetricTracker? messageQueueMetric;
    private ICounterMetricTracker? pageVisitsMetric;
    private ICounterMetricTracker? sessionStorageSizeMetric;

    public override string Id => HubId;

    /// <summary>
    /// The gauges start at 0 so they report a defined value before the first update arrives. The
    /// page-visit counter only ever receives increments.
    /// </summary>
    protected override void OnActivate()
    {
        // For messages the unit of 1 corresponds to a message. Whereas for session_storage it corresponds to a kilobyte.
        messageQueueMetric = BuildSimpleCounterMetric(MessageQueueSizeMetricId, MetricsTypes.Gauge);
        messageQueueMetric.SetGauge(0);

        sessionStorageSizeMetric = BuildSimpleCounterMetric(SessionStorageSizeMetricId, MetricsTypes.Gauge);
        sessionStorageSizeMetric.SetGauge(0);

        // Counter here will track the total page visits to MCM.
        pageVisitsMetric = BuildSimpleCounterMetric(PageVisitsMetricId, MetricsTypes.Counter);
    }

    /// <summary>
    /// Only the first resource-metrics entry and its first scope-metrics entry are read; any later
    /// entries in the request are ignored.
    /// </summary>
    public void IncomingUpdate(ExportMetricsServiceRequestDto? exportRequest)
    {
        var resourceMetrics = exportRequest?.ResourceMetrics.FirstOrDefault();
        var metrics = resourceMetrics?.ScopeMetrics.FirstOrDefault();

        // A null request, an empty resource or scope list, or a null metrics list makes the whole
        // update do nothing.
        if (metrics?.Metrics == null) return;

        foreach (var metric in metrics.Metrics)
            switch (metric.Name)
            {
                case MessageQueueSizeMetricId:
                    // A gauge takes the integer value of its first data point only, replacing the
                    // previous value rather than adding to it.
                    messageQueueMetric!.SetGauge(metric.Gauge!.DataPoints[0].AsInt);
                    break;

                case SessionStorageSizeMetricId:
                    sessionStorageSizeMetric!.SetGauge(metric.Gauge!.DataPoints[0].AsInt);
                    break;

                case PageVisitsMetricId:
                    // Retrieve the counter values for the "page_visit" counter.
                    foreach (var dataPoint in metric.Sum!.DataPoints)
                    {
                        // Each attribute keeps only its string value, so attributes that carry
                        // other value kinds become null entries.
                        var telemetryAttributes = dataPoint.Attributes.Select(kv => new KeyValuePair<string, object?>(kv.Key, kv.Value.StringValue)).ToList();
                        // The double is cast to long, which cuts off the fraction: 2.9 visits
                        // becomes an increment of 2.
                        var incrementValue = (long) dataPoint.AsDouble;
                        pageVisitsMetric!.Change(incrementValue, telemetryAttributes);
                    }

                    break;

                default:
                    Log.Debug($"Unrecognized FE telemetry type: {metric.Name}");
                    break;
            }
    }
}
