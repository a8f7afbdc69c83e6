/*
 * Reports whether rules can complete, with any known exception message.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

public record struct AggregatedRuleCompletionResult(bool CanComplete, bool KnownExceptionExists, string KnownExceptionMessage);
