/*
 * Telemetry hub for the log server, covering decompress-and-store, database re-index and database
 * truncation runs, each paired with a duration counter, plus a plain count of dropped syslog
 * messages. Each Start method increments its run counter and returns a TelemetryStopwatch built on
 * the matching duration counter. Reload swaps the static Instance for the hub that the metrics
 * service returns for HubId.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.LoggingService.Utilities.Telemetry
{
    public class LogServerTelemetryHub : TelemetryHub
    {
        public const string HubId = "LogServer";

        private ICounterMetricTracker decompressAndStore;
        private ICounterMetricTracker decompressAndStoreMs;
        private ICounterMetricTracker databaseReIndex;
        private ICounterMetricTracker databaseReIndexMs;
        private ICounterMetricTracker databaseTruncation;
        private ICounterMetricTracker databaseTruncationMs;
        private ICounterMetricTracker droppedSyslogMessages;

        public static LogServerTelemetryHub Instance { get; private set; }

        /// <summary>
        /// Instance stays null until the first Reload, and each call reassigns it from the metrics
        /// service.
        /// </summary>
        public static void Reload() => Instance = MetricsStaticService.Instance.GetTelemetryHub<LogServerTelemetryHub>(HubId);

        public override string Id => HubId;

        protected override void OnActivate()
        {
            decompressAndStore = BuildSimpleCounterMetric("DecompressAndStore");
            decompressAndStoreMs = BuildSimpleCounterMetric("DecompressAndStoreDurationMs");

            databaseReIndex = BuildSimpleCounterMetric("DatabaseReIndex");
            databaseReIndexMs = BuildSimpleCounterMetric("DatabaseReIndexDurationMs");

            databaseTruncation = BuildSimpleCounterMetric("DatabaseTruncation");
            databaseTruncationMs = BuildSimpleCounterMetric("DatabaseTruncationDurationMs");

            droppedSyslogMessages = BuildSimpleCounterMetric("DroppedSyslogMessages");
        }

        /// <summary>
        /// The counters are null until OnActivate assigns them, so the hub must be activated before
        /// these methods are called.
        /// </summary>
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
        /// Unlike the Start methods, this returns no stopwatch, because dropped messages are only
        /// counted.
        /// </summary>
        public void IncrementDroppedSyslogMessages() => droppedSyslogMessages.Increment();
    }
}
