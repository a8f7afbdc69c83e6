using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.LoggingService.Utilities.Telemetry;

/// <summary>
/// This telemetry hub contains common metrics that are shared across all IoT components, use this generic component when there are no common endpoints
/// </summary>
public class CommonMetricsTeleHub : TelemetryHub
{
    public const string HubId = "CommonMetrics";

    public override string Id => HubId;

    /// <summary>
    /// It is recommended to use a static reference to your telemetry hubs to avoid needing to call GetTelemetryHub every time you want to use a hub
    /// Simply use YourHubClass.Instance when you need to access the hub and a static constructor will only set this property once
    /// </summary>
    public static CommonMetricsTeleHub Instance { get; private set; }

    /// <summary>
    /// This is used to set the Instance of the telemetry hub, if this is not called the Instance will be null
    /// </summary>
    public static void Initialize()
    {
        // Null while telemetry is inactive, unregistered or of another type, so Instance may stay
        // null.
        Instance = MetricsStaticService.Instance.GetTelemetryHub<CommonMetricsTeleHub>(HubId);
    }

    /// <summary>
    /// Item1 counts occurrences and Item2 accumulates the "DurationMs" total for the same enum
    /// value.
    /// </summary>
    private Dictionary<CommonMetrics, (ICounterMetricTracker, ICounterMetricTracker)> knownMetrics = new();

    public ITelemetryStopwatch GetStopWatchFor(CommonMetrics metricId, bool incrementCounter = false)
    {
        if (knownMetrics.TryGetValue(metricId, out var tuple))
        {
            if (incrementCounter)
            {
                // Counts one more occurrence before timing starts, so the count includes calls
                // that are still running.
                tuple.Item1.Increment();
            }

            return new TelemetryStopwatch(tuple.Item2);
        }

        // Null when OnActivate has not run for this hub yet.
        return null;
    }

    public void Increment(CommonMetrics metricId, long value = 1)
    {
        if (knownMetrics.TryGetValue(metricId, out var tuple))
        {
            tuple.Item1.Change(value);
        }
    }

    protected override void OnActivate()
    {
        var enumType = typeof (CommonMetrics);
        foreach (var enumValue in Enum.GetValues(enumType))
        {
            string nameFromAttribute = null;
            var name = enumValue.ToString();
            // Filtered by declaring type so that only the enum's own field is taken.
            var memberInfo = enumType.GetMember(name).FirstOrDefault(m => m.DeclaringType == enumType);

            var attributes = memberInfo.GetCustomAttributes(typeof(CommonMetricInfoAttribute), false);
            if (attributes is { Length: > 0 })
            {
                nameFromAttribute = ((CommonMetricInfoAttribute)attributes[0]).Name;
            }

            // With no attribute the enum member name is used, e.g. RabbitMqProcessingTime plus
            // RabbitMqProcessingTimeDurationMs.
            nameFromAttribute ??= name;
            var metric = BuildSimpleCounterMetric(nameFromAttribute, MetricsTypes.IncrementalCounter);
            var metricDeltaMs = BuildSimpleCounterMetric($"{nameFromAttribute}DurationMs", MetricsTypes.IncrementalCounter);
            knownMetrics[(CommonMetrics)enumValue] = (metric, metricDeltaMs);
        }
    }
}
