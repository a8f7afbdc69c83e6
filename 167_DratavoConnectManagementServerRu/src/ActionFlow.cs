/*
 * Describes how a failed action reacts: retry up to a limit, or jump to another action index.
 */
namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

public record ActionFlow(IFailFlowReaction OnFail);

public record ActionFlowReactionRetry(int RetryAttemptLimit, IRetryFailFlowReaction OnFail) : IFailFlowReaction;

public record ActionFlowReactionGoTo(int GoToIndex) : IRetryFailFlowReaction, IFailFlowReaction;
