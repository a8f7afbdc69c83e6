/*
 * Counts rule evaluations and hands callers stopwatches tied to evaluation and action-firing
 * duration counters, all of which are created when the hub activates.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    internal class RuleServiceTeleHub : TelemetryHub, IRuleEngineTeleHub
    {
        public const string HubId = "RuleService";

        public override string Id => HubId;

        private ICounterMetricTracker ruleEvaluationCounter;
        private ICounterMetricTracker ruleEvaluationMsCounter;
        private ICounterMetricTracker actionFiringMsCounter;

        /// <summary>
        /// The three counter fields stay null until this runs, so the Start methods must only be
        /// called after activation.
        /// </summary>
        protected override void OnActivate()
        {
            ruleEvaluationCounter = this.BuildSimpleCounterMetric("RuleEvaluation", MetricsTypes.IncrementalCounter);
            ruleEvaluationMsCounter = this.BuildSimpleCounterMetric("RuleEvaluationDurationMs", MetricsTypes.IncrementalCounter);
            actionFiringMsCounter = this.BuildSimpleCounterMetric("ActionFiringDurationMs", MetricsTypes.IncrementalCounter);
        }

        public ITelemetryStopwatch StartRuleEvaluation()
        {
            // The count rises when evaluation starts, not when it finishes.
            ruleEvaluationCounter.Increment();
            return new TelemetryStopwatch(ruleEvaluationMsCounter);
        }

        public ITelemetryStopwatch StartActionFiring()
        {
            // Firings get no count of their own, only this stopwatch.
            return new TelemetryStopwatch(actionFiringMsCounter);
        }
    }
}
