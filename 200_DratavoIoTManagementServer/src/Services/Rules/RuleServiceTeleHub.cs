using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.Rules;

/// <summary>
/// Telemetry hub for the rule engine pipeline. Counters:
///   - RuleEvaluation: number of rule evaluations started
///   - RuleEvaluationDurationMs: time spent in rule evaluation
///   - ActionFiringDurationMs: time spent firing a single action
/// </summary>
internal class RuleServiceTeleHub : TelemetryHub, IRuleEngineTeleHub
{
    public const string HubId = "RuleService";

    /// <summary>
    /// The null! fields are assigned only in OnActivate, so calling StartRuleEvaluation or
    /// StartActionFiring before activation dereferences null.
    /// </summary>
    private ICounterMetricTracker ruleEvaluationCounter = null!;
    private ICounterMetricTracker ruleEvaluationMsCounter = null!;
    private ICounterMetricTracker actionFiringMsCounter = null!;

    public override string Id => HubId;

    protected override void OnActivate()
    {
        ruleEvaluationCounter = BuildSimpleCounterMetric("RuleEvaluation");
        ruleEvaluationMsCounter = BuildSimpleCounterMetric("RuleEvaluationDurationMs");
        actionFiringMsCounter = BuildSimpleCounterMetric("ActionFiringDurationMs");
    }

    public ITelemetryStopwatch StartRuleEvaluation()
    {
        // The evaluation count is bumped when timing starts, so evaluations that throw or never
        // stop the stopwatch are still counted.
        ruleEvaluationCounter.Increment();
        return new TelemetryStopwatch(ruleEvaluationMsCounter);
    }

    /// <summary>
    /// Action firing has no count of its own, only a duration.
    /// </summary>
    public ITelemetryStopwatch StartActionFiring() => new TelemetryStopwatch(actionFiringMsCounter);
}
