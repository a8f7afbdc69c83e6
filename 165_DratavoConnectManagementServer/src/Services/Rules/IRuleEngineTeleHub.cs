/*
 * Starts telemetry stopwatches that time rule evaluation and action firing.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Rules;

public interface IRuleEngineTeleHub
{
	ITelemetryStopwatch StartRuleEvaluation();
	ITelemetryStopwatch StartActionFiring();
}
