/*
 * Abstract telemetry hub that publishes the total permits granted and the current buffer size as
 * two metrics. The subclasses differ only in their Id.
 */
using Serilog;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.Common.RateLimiting;
public abstract class RateLimitingTeleHub : TelemetryHub
{
    ICounterMetricTracker totalGrantedTracker;  
    ICounterMetricTracker bufferSizeTracker;  
    
    /// <summary>
    /// Creates both trackers, so SetRates needs this to have run first or the trackers are still
    /// null.
    /// </summary>
    protected override void OnActivate() {
        totalGrantedTracker = BuildSimpleCounterMetric("TotalGranted", MetricsTypes.IncrementalCounter);
        bufferSizeTracker = BuildSimpleCounterMetric("BufferSize", MetricsTypes.Gauge);
    }
    
    public void SetRates(long totalGranted, int bufferSize) {
        totalGrantedTracker.SetGauge(totalGranted);
        bufferSizeTracker.SetGauge(bufferSize);
    }
}

/// <summary>
/// Each subclass supplies a distinct Id constant, which separates the email, SMS and Slack metrics.
/// </summary>
public class EmailRateLimitingTeleHub : RateLimitingTeleHub
{
    public const string SpecificHubId = "EmailRateLimiting";
    public override string Id => SpecificHubId;
}

public class SmsRateLimitingTeleHub : RateLimitingTeleHub
{
    public const string SpecificHubId = "SmsRateLimiting";
    public override string Id => SpecificHubId;
}

public class SlackRateLimitingTeleHub : RateLimitingTeleHub
{
    public const string SpecificHubId = "SlackRateLimiting";
    public override string Id => SpecificHubId;
}
