/*
 * Carries the reaction an action takes when it fails.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public record ActionFlow(IFailFlowReaction OnFail);
