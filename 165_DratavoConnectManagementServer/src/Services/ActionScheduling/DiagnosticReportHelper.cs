/*
 * Holds the key names for diagnostic report properties and builds a report named "PeekProbe" from
 * a peek probe's state.
 */
using Dratavo.Connect.Common.Diagnostics;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public static class DiagnosticReportHelper
{
	public const string PeekProbeResult = nameof(PeekProbeResult);
	public const string PeekProbePriority = nameof(PeekProbePriority);
	public const string PeekProbeResourceConditionPresent = nameof(PeekProbeResourceConditionPresent);
	public const string ResourcesState = nameof(ResourcesState);
	public const string AggregatedRuleActivityIds = nameof(AggregatedRuleActivityIds);
	public const string RuleActivities = nameof(RuleActivities);

	/// <summary>
	/// Stores the result and priority as strings, and only whether a resource condition is present,
	/// as a bool.
	/// </summary>
	public static DiagnosticReport BuildForPeekProbe(IPeekProbe peekProbe)
	{
		return new DiagnosticReport("PeekProbe")
		{
			Properties =
			{
				[PeekProbeResult] = peekProbe.PeekProbeResult.ToString(),
				[PeekProbePriority] = peekProbe.Priority.ToString(),
				[PeekProbeResourceConditionPresent] = (peekProbe.ResourceCondition != null),
			},
		};
	}
}
