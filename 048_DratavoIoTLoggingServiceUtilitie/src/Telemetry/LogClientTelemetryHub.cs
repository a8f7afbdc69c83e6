/*
 * Telemetry hub that counts compression and upload runs and records their durations. OnActivate
 * builds the four counters. Each Start method increments its run counter and returns a
 * TelemetryStopwatch built on the matching duration counter. Reload replaces the static Instance
 * with the hub that the metrics service returns for HubId.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.LoggingService.Utilities.Telemetry
{
    public class LogClientTelemetryHub : TelemetryHub
    {
        public const string HubId = "LogClient";

        private ICounterMetricTracker compression;
        private ICounterMetricTracker compressionMs;
        private ICounterMetricTracker uploading;
        private ICounterMetricTracker uploadingMs;

        public static LogClientTelemetryHub Instance { get; private set; }

        public static void Reload() => Instance = MetricsStaticService.Instance.GetTelemetryHub<LogClientTelemetryHub>(HubId);

        public override string Id => HubId;

        protected override void OnActivate()
        {
            compression = BuildSimpleCounterMetric("Compression");
            compressionMs = BuildSimpleCounterMetric("CompressionDurationMs");
            uploading = BuildSimpleCounterMetric("Uploading");
            uploadingMs = BuildSimpleCounterMetric("UploadingDurationMs");
        }

        /// <summary>
        /// The counters stay null until OnActivate assigns them, so the hub must be activated
        /// before either Start method is called.
        /// </summary>
        public ITelemetryStopwatch StartCompression()
        {
            compression.Increment();

            return new TelemetryStopwatch(compressionMs);
        }

        public ITelemetryStopwatch StartUploading()
        {
            uploading.Increment();

            return new TelemetryStopwatch(uploadingMs);
        }
    }
}
