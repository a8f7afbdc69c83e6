/*
 * Telemetry hub that counts macro events: background syncs and their failures, macro processing
 * failures, and resolve and search runs with their durations. The tracker fields stay null until
 * OnActivate builds them, so the Add and Start methods depend on activation having run. Each Start
 * method increments its run counter and returns a stopwatch bound to the matching duration
 * counter.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    public class MacrosCounterTeleHub : TelemetryHub
    {
        #region Private Fields
        /// <summary>
        /// Returned by Id; the hub is identified by this string.
        /// </summary>
        public const string HubId = "MacrosCounter";

        private ICounterMetricTracker macroSearchesCounter;

        private ICounterMetricTracker macroSearchesMsCounter;

        private ICounterMetricTracker macroResolvingCounter;

        private ICounterMetricTracker macroResolvingMsCounter;


        private ICounterMetricTracker backgroundSyncCounter;

        private ICounterMetricTracker backgroundSyncErrorCounter;

        private ICounterMetricTracker macroProcessingErrorCounter;
        #endregion

        #region Public Props
        public override string Id => HubId;
        #endregion

        #region Protected Methods
        protected override void OnActivate()
        {
            backgroundSyncCounter = BuildSimpleCounterMetric("BackSync", MetricsTypes.Counter);
            backgroundSyncErrorCounter = BuildSimpleCounterMetric("BackSyncFailures", MetricsTypes.Counter);

            macroProcessingErrorCounter = BuildSimpleCounterMetric("MacroProcessingFailures", MetricsTypes.Counter);

            macroResolvingCounter = BuildSimpleCounterMetric("MacroResolvings", MetricsTypes.Counter);
            // The duration metrics are plain Counter metrics handed to TelemetryStopwatch, so they
            // hold a duration figure rather than a count of runs.
            macroResolvingMsCounter = BuildSimpleCounterMetric("MacroResolvingsDurationMs", MetricsTypes.Counter);
            macroSearchesCounter = BuildSimpleCounterMetric("MacroSearches", MetricsTypes.Counter);
            macroSearchesMsCounter = BuildSimpleCounterMetric("MacroSearchesDurationMs", MetricsTypes.Counter);
        }
        #endregion

        #region Public Methods
        public void AddSyncEvent()
        {
            backgroundSyncCounter.Increment();
        }

        public void AddSyncFailuresEvent()
        {
            backgroundSyncErrorCounter.Increment();
        }

        public void AddMacroProcessingFailures()
        {
            macroProcessingErrorCounter.Increment();
        }

        /// <summary>
        /// MacroProbe calls this once per batch, so the count is of batches rather than devices.
        /// </summary>
        public ITelemetryStopwatch StartMacroResolving()
        {
            macroResolvingCounter.Increment();

            return new TelemetryStopwatch(macroResolvingMsCounter);
        }

        public ITelemetryStopwatch StartMacroSearch()
        {
            macroSearchesCounter.Increment();

            return new TelemetryStopwatch(macroSearchesMsCounter);
        }
        #endregion
    }
}
