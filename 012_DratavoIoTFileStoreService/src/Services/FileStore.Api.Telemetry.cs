/*
 * Exposes file store API telemetry as four metrics: a gauge of active throttled IO streams, and
 * counters of throttled bytes, downloads and uploads. The trackers are built in OnActivate, so the
 * tracking methods rely on activation having run first; until then the fields hold null.
 * FileStoreApiTeleHubDummy implements the same interface with empty methods, so callers can use
 * the interface without a live hub.
 */
using Dratavo.IoT.Telemetry;


namespace Dratavo.IoT.FileStoreService.Services
{
    public class FileStoreApiTeleHub : TelemetryHub, IFileStoreApiTeleHub
    {
        public const string HubId = "FileStoreApi";

        ICounterMetricTracker throttledActiveIOStreams = null!;
        ICounterMetricTracker throttledBytesTransferedTotal = null!;
        ICounterMetricTracker downloads = null!;
        ICounterMetricTracker uploads = null!;

        public override string Id => HubId;

        public FileStoreApiTeleHub()
        {
        }

        protected override void OnActivate()
        {
            throttledActiveIOStreams = BuildSimpleCounterMetric("ThrottledActiveIOStreams", MetricsTypes.Gauge);
            throttledBytesTransferedTotal = BuildSimpleCounterMetric("ThrottledBytesTransferedTotal", MetricsTypes.Counter);

            downloads = BuildSimpleCounterMetric("Downloads", MetricsTypes.Counter);
            uploads = BuildSimpleCounterMetric("Uploads", MetricsTypes.Counter);
        }

        #region Throttled IO stream and traffic

        /// <summary>
        /// Created and disposed calls must pair up for the gauge to show the current number of
        /// streams.
        /// </summary>
        public void ThrottledIOstreamCreated() => throttledActiveIOStreams.Increment();

        public void ThrottledIOstreamDisposed() => throttledActiveIOStreams.Decrement();

        /// <summary>
        /// Adds bytesNumber through Change rather than Increment, so one call records a whole chunk
        /// of bytes.
        /// </summary>
        public void AddThrottledBytesTransfered(long bytesNumber) => throttledBytesTransferedTotal.Change(bytesNumber);

        #endregion

        #region Downloads/Uploads

        public void DownloadStarted() => downloads.Increment();

        public void UploadStarted() => uploads.Increment();

        #endregion
    }

    public class FileStoreApiTeleHubDummy : IFileStoreApiTeleHub
    {
        public void AddThrottledBytesTransfered(long bytesNumber) { }

        public void ThrottledIOstreamCreated() { }

        public void ThrottledIOstreamDisposed() { }

        public void DownloadStarted() { }

        public void UploadStarted() { }
    }
}
