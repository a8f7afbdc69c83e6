/*
 * Publishes file store API metrics through the telemetry hub base class: a gauge of active
 * throttled IO streams, a running total of throttled bytes, and download and upload counts. The
 * metric trackers are built only in OnActivate. A no-op implementation of the same interface lets
 * callers report without anything being recorded.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.FileStoreService.Services;

public class FileStoreApiTeleHub : TelemetryHub, IFileStoreApiTeleHub
{
    public const string HubId = "FileStoreApi";

    public override string Id => HubId;

    /// <summary>
    /// All four stay null until OnActivate runs, and the reporting methods dereference them with
    /// the null-forgiving operator, so activation must come first.
    /// </summary>
    private ICounterMetricTracker? throttledActiveIOStreams;
    private ICounterMetricTracker? throttledBytesTransferedTotal;
    private ICounterMetricTracker? downloads;
    private ICounterMetricTracker? uploads;
    
    public FileStoreApiTeleHub()
    {
       
    }

    protected override void OnActivate()
    {
        // An up-down counter, so it rises as throttled streams are created and falls as they are
        // disposed; created and disposed calls must be paired for the value to stay accurate.
        throttledActiveIOStreams = BuildSimpleCounterMetric("ThrottledActiveIOStreams",MetricsTypes.UpDown);
        throttledBytesTransferedTotal = BuildSimpleCounterMetric("ThrottledBytesTransferedTotal",MetricsTypes.IncrementalCounter);
        downloads = BuildSimpleCounterMetric("Downloads", MetricsTypes.IncrementalCounter);
        uploads = BuildSimpleCounterMetric("Uploads", MetricsTypes.IncrementalCounter);
    }

    public void ThrottledIOstreamCreated()
    {
        throttledActiveIOStreams!.Increment();
    }
    
    public void ThrottledIOstreamDisposed()
    {
        throttledActiveIOStreams!.Decrement();
    }

    public void AddThrottledBytesTransfered(long bytesNumber)
    {
        // Adds bytesNumber to the incremental total for each reported transfer.
        throttledBytesTransferedTotal!.Change(bytesNumber);
    }

    public void DownloadStarted()
    {
        downloads!.Increment();
    }

    public void UploadStarted()
    {
        uploads!.Increment();
    }
}

/// <summary>
/// Every method is empty, so no metric is ever recorded through this type.
/// </summary>
public class FileStoreApiTeleHubDummy : IFileStoreApiTeleHub
{
    public void AddThrottledBytesTransfered(long bytesNumber)
    {
    }

    public void ThrottledIOstreamCreated()
    {
    }

    public void ThrottledIOstreamDisposed()
    {
    }

    public void DownloadStarted()
    {
    }

    public void UploadStarted()
    {
    }
}
