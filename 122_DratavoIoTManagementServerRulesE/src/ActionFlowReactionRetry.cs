namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

// Represents a reaction to an action fail: retry
public record ActionFlowReactionRetry(int RetryAttemptLimit, IRetryFailFlowReaction OnFail) : IFailFlowReaction;
