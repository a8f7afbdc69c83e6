/*
 * Telemetry hub for macro work. It counts background sync runs and their failures, macro
 * processing failures, and the number and duration of macro resolutions and searches. The trackers
 * are created only in OnActivate, so the Add and Start methods depend on activation having run;
 * before that, the tracker fields are null.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    public class MacrosCounterTeleHub : TelemetryHub
    {
        public const string HubId = "MacrosCounter";

        private ICounterMetricTracker macroSearchesCounter;
        private ICounterMetricTracker macroSearchesMsCounter;

        private ICounterMetricTracker macroResolvingCounter;
        private ICounterMetricTracker macroResolvingMsCounter;

        private ICounterMetricTracker backgroundSyncCounter;
        private ICounterMetricTracker backgroundSyncErrorCounter;
        private ICounterMetricTracker macroProcessingErrorCounter;

        /// <summary>
        /// Other code finds this hub under the id "MacrosCounter".
        /// </summary>
        public override string Id => HubId;

        protected override void OnActivate()
        {
            // Creats counters
            backgroundSyncCounter = BuildSimpleCounterMetric("BackSync", MetricsTypes.Counter);
            backgroundSyncErrorCounter = BuildSimpleCounterMetric("BackSyncFailures", MetricsTypes.Counter);
            macroProcessingErrorCounter = BuildSimpleCounterMetric("MacroProcessingFailures", MetricsTypes.Counter);
            macroResolvingCounter = BuildSimpleCounterMetric("MacroResolvings", MetricsTypes.Counter);
            macroResolvingMsCounter = BuildSimpleCounterMetric("MacroResolvingsDurationMs", MetricsTypes.Counter);
            macroSearchesCounter = BuildSimpleCounterMetric("MacroSearches", MetricsTypes.Counter);
            macroSearchesMsCounter = BuildSimpleCounterMetric("MacroSearchesDurationMs", MetricsTypes.Counter);
        }

        /// <summary>
        /// Each call increments the tracker by one; the null argument is passed as-is to Increment.
        /// </summary>
        public void AddSyncEvent() => backgroundSyncCounter.Increment(null);
        public void AddSyncFailuresEvent() => backgroundSyncErrorCounter.Increment(null);
        public void AddMacroProcessingFailures() => macroProcessingErrorCounter.Increment(null);

        /// <summary>
        /// A run is counted when it starts, so runs that later fail are still counted. The returned
        /// stopwatch is tied to the duration metric.
        /// </summary>
        public ITelemetryStopwatch StartMacroResolving()
        {
            macroResolvingCounter.Increment(null);
            return new TelemetryStopwatch(macroResolvingMsCounter);
        }

        /// <summary>
        /// Works the same way as StartMacroResolving, but with the search counters.
        /// </summary>
        public ITelemetryStopwatch StartMacroSearch()
        {
            macroSearchesCounter.Increment(null);
            return new TelemetryStopwatch(macroSearchesMsCounter);
        }
    }
}
