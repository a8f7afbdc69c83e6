using Dratavo.Connect.ManagementServer.Rules.Engine2;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Represents an optional rule execution context.
/// </summary>
/// <param name="RuleId">The rule identifier value.</param>
/// <param name="ChainId">The chain identifier value.</param>
/// <param name="UserId">The user identifier value.</param>
public record struct RuleRunCtxOptional(int? RuleId, uint? ChainId, int? UserId)
{
    /// <summary>
    /// Reusable optional value.
    /// </summary>
    public static RuleRunCtxOptional Empty => new(null, null, null);
};
