namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

/// <summary>
/// What an action flow does when its action fails: retry, go to another block, interrupt the rule
/// or continue (see ActionFlow).
/// </summary>
public interface IFailFlowReaction
{
}

/// <summary>
/// What a retry does once its attempts are used up; a retry cannot chain another retry.
/// </summary>
public interface IRetryFailFlowReaction
{
}
