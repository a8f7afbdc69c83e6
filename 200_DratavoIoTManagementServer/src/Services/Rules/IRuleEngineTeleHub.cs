using Dratavo.IoT.Telemetry;
namespace Dratavo.IoT.ManagementServer.Services.Rules;

/// <summary>
/// IRuleEngineTeleHub serves as a Service which provides a hub to perform RuleEngine telemetry operations
/// </summary>
public interface IRuleEngineTeleHub
{
    /// <summary>
    /// Starts the stop watch which records the execution time of RuleEvaluation
    /// </summary>
    ITelemetryStopwatch StartRuleEvaluation();

    /// <summary>
    /// Starts the stop watch which records the execution time of Action firing
    /// </summary>
    ITelemetryStopwatch StartActionFiring();
}
