/*
 * Collects metrics and a tracing activity for the database maintenance job. OnActivate builds one
 * counter per metric plus the ActivitySource. The job calls the Start methods inside using blocks,
 * so each returned stopwatch or activity ends when its block ends. Durations are fed into counter
 * metrics whose names end in Ms.
 */
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.Telemetry;
using System.Diagnostics;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    public class DatabaseMaintenanceJobTelemetryHub : TelemetryHub
    {
        public const string TracingIndexReindexingName = "DbReindexing";
        /// <summary>
        /// Same value as HubId, the key the job passes to GetTelemetryHub.
        /// </summary>
        public override string Id => HubId;
        public const string HubId = "DbMaintenance";

        public void JobRun() => jobRun.Increment();

        /// <summary>
        /// Each Start method returns a new stopwatch bound to the matching duration counter.
        /// </summary>
        public ITelemetryStopwatch StartHistoricalDataProcessing() => new TelemetryStopwatch(historicalDataProcessingTimeMs);
        public ITelemetryStopwatch StartDeviceCertificatesProcessing() => new TelemetryStopwatch(deviceCertificatesProcessingTimeMs);
        public ITelemetryStopwatch StartAuditHistoryProcessing() => new TelemetryStopwatch(auditHistoryProcessingTimeMs);
        public ITelemetryStopwatch StartActivitiesTablesProcessing() => new TelemetryStopwatch(activitiesTablesProcessingTimeMs);
        public void CountFailures() => failures.Increment();

        /// <summary>
        /// Counts the re-index run when it starts and returns a stopwatch that feeds the re-index
        /// duration counter.
        /// </summary>
        public ITelemetryStopwatch StartDatabaseReIndex()
        {
            databaseReIndex.Increment();
            return new TelemetryStopwatch(databaseReIndexMs);
        }

        /// <summary>
        /// ActivitySource.CreateActivity returns null when no listener samples the source, so
        /// ?.Start() hands TracingActivity a null activity in that case.
        /// </summary>
        public ITracingActivity StartDatabaseReIndexTracing() => new TracingActivity(activitySource.CreateActivity(TracingIndexReindexingName, ActivityKind.Internal)?.Start());
        
        /// <summary>
        /// Every counter and the activity source stay null until this runs.
        /// </summary>
        protected override void OnActivate()
        {
            activitySource = new ActivitySource(HubId);
            jobRun = BuildSimpleCounterMetric("JobRun", MetricsTypes.Counter);
            historicalDataProcessingTimeMs = BuildSimpleCounterMetric("HistoricalDataProcessingTimeMs", MetricsTypes.Counter);
            deviceCertificatesProcessingTimeMs = BuildSimpleCounterMetric("DeviceCertificatesProcessingTimeMs", MetricsTypes.Counter);
            auditHistoryProcessingTimeMs = BuildSimpleCounterMetric("AuditHistoryProcessingTimeMs", MetricsTypes.Counter);
            activitiesTablesProcessingTimeMs = BuildSimpleCounterMetric("ActivitiesTablesProcessingTimeMs", MetricsTypes.Counter);
            failures = BuildSimpleCounterMetric("Failures", MetricsTypes.Counter);
            databaseReIndex = BuildSimpleCounterMetric("DatabaseReIndex", MetricsTypes.Counter);
            databaseReIndexMs = BuildSimpleCounterMetric("DatabaseReIndexDurationMs", MetricsTypes.Counter);
        }

        /// <summary>
        /// Reports that this hub produces traces through its own ActivitySource.
        /// </summary>
        public override bool TracesSource => true;

        private ICounterMetricTracker jobRun;
        private ICounterMetricTracker historicalDataProcessingTimeMs;
        private ICounterMetricTracker deviceCertificatesProcessingTimeMs;
        private ICounterMetricTracker auditHistoryProcessingTimeMs;
        private ICounterMetricTracker activitiesTablesProcessingTimeMs;
        private ICounterMetricTracker databaseReIndex;
        private ICounterMetricTracker databaseReIndexMs;
        private ICounterMetricTracker failures;

        private ActivitySource? activitySource;
    }
}
