namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

// Represents a reaction to an action fail: goto
public record ActionFlowReactionGoTo(int GoToIndex) : IRetryFailFlowReaction;
