/*
 * Groups log pipeline metrics into two telemetry hubs, one for the client side and one for the
 * server side. Each hub builds its counters in OnActivate and publishes a static Instance that
 * Reload fetches by HubId from MetricsStaticService. Most timed operations are a pair: a count
 * counter that is incremented when the operation starts and a duration counter that is handed to a
 * new TelemetryStopwatch returned to the caller. The server hub also has a plain counter with no
 * stopwatch. The counter fields are assigned only in OnActivate, so the Start methods depend on
 * activation having run first.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.LoggingService.Utilities.Telemetry
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class LogClientTelemetryHub : TelemetryHub
    {
        /// <summary>
        /// This is the key Reload uses to look the hub up and the value that Id reports.
        /// </summary>
        public const string HubId = "LogClient";

        private ICounterMetricTracker compression;
        private ICounterMetricTracker compressionMs;
        private ICounterMetricTracker uploading;
        private ICounterMetricTracker uploadingMs;

        /// <summary>
        /// Instance stays null until Reload is called, and it is replaced on each Reload.
        /// </summary>
        public static LogClientTelemetryHub Instance { get; private set; }

        public static void Reload()
        {
            Instance = MetricsStaticService.Instance.GetTelemetryHub<LogClientTelemetryHub>(HubId);
        }

        public override string Id => HubId;
        protected override void OnActivate()
        {
            // Each operation gets a count counter and a matching DurationMs counter, and the Start
            // methods below use these pairs.
            compression = BuildSimpleCounterMetric("Compression", MetricsTypes.DataOnly);
            compressionMs = BuildSimpleCounterMetric("CompressionDurationMs", MetricsTypes.DataOnly);
            uploading = BuildSimpleCounterMetric("Uploading", MetricsTypes.DataOnly);
            uploadingMs = BuildSimpleCounterMetric("UploadingDurationMs", MetricsTypes.DataOnly);
        }

        public ITelemetryStopwatch StartCompression()
        {
            // The count is raised when work starts, so an operation that fails still counts, even
            // if its stopwatch is never stopped.
            compression.Increment();
            return new TelemetryStopwatch(compressionMs);
        }

        public ITelemetryStopwatch StartUploading()
        {
            uploading.Increment();
            return new TelemetryStopwatch(uploadingMs);
        }
    }

    /// <summary>
    /// Works the same way as the client hub, with the server's storage, reindex and truncation
    /// operations, under the key LogServer.
    /// </summary>
    public class LogServerTelemetryHub : TelemetryHub
    {
        public const string HubId = "LogServer";

        private ICounterMetricTracker decompressAndStore;
        private ICounterMetricTracker decompressAndStoreMs;
        private ICounterMetricTracker databaseReIndex;
        private ICounterMetricTracker databaseReIndexMs;
        private ICounterMetricTracker databaseTruncation;
        private ICounterMetricTracker databaseTruncationMs;
        /// <summary>
        /// This counter has no duration partner; it is only incremented, through
        /// IncrementDroppedSyslogMessages.
        /// </summary>
        private ICounterMetricTracker droppedSyslogMessages;

        public static LogServerTelemetryHub Instance { get; private set; }

        public static void Reload()
        {
            Instance = MetricsStaticService.Instance.GetTelemetryHub<LogServerTelemetryHub>(HubId);
        }

        public override string Id => HubId;
        protected override void OnActivate()
        {
            decompressAndStore = BuildSimpleCounterMetric("DecompressAndStore", MetricsTypes.DataOnly);
            decompressAndStoreMs = BuildSimpleCounterMetric("DecompressAndStoreDurationMs", MetricsTypes.DataOnly);
            databaseReIndex = BuildSimpleCounterMetric("DatabaseReIndex", MetricsTypes.DataOnly);
            databaseReIndexMs = BuildSimpleCounterMetric("DatabaseReIndexDurationMs", MetricsTypes.DataOnly);
            databaseTruncation = BuildSimpleCounterMetric("DatabaseTruncation", MetricsTypes.DataOnly);
            databaseTruncationMs = BuildSimpleCounterMetric("DatabaseTruncationDurationMs", MetricsTypes.DataOnly);
            droppedSyslogMessages = BuildSimpleCounterMetric("DroppedSyslogMessages", MetricsTypes.DataOnly);
        }

        public ITelemetryStopwatch StartDecompressionAndStore()
        {
            decompressAndStore.Increment();
            return new TelemetryStopwatch(decompressAndStoreMs);
        }

        public ITelemetryStopwatch StartDatabaseReIndex()
        {
            databaseReIndex.Increment();
            return new TelemetryStopwatch(databaseReIndexMs);
        }

        public ITelemetryStopwatch StartDatabaseTruncation()
        {
            databaseTruncation.Increment();
            return new TelemetryStopwatch(databaseTruncationMs);
        }

        /// <summary>
        /// No stopwatch is returned, because dropped messages are only counted.
        /// </summary>
        public void IncrementDroppedSyslogMessages()
        {
            droppedSyslogMessages.Increment();
        }
    }
}
