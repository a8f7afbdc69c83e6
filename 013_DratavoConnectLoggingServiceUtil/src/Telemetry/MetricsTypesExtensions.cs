namespace Dratavo.Connect.Telemetry;

/// <summary>
/// The logging hubs name <c>MetricsTypes.DataOnly</c>, a member the shared enum does not have:
/// their counters only accumulate data (counts and milliseconds), which is an incremental counter.
/// </summary>
public static class MetricsTypesExtensions
{
    extension(MetricsTypes)
    {
        public static MetricsTypes DataOnly => MetricsTypes.IncrementalCounter;
    }
}
