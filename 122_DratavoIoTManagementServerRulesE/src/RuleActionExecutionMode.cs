namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

/// <summary>
/// Enumeration of possible modes of execution of a rule's actions.
/// </summary>
public enum RuleActionExecutionMode
{
    /// <summary>
    /// Actions run independently of each other, not waiting on one another.
    /// </summary>
    NonSequential,
    /// <summary>
    /// Actions run one after another, in order.
    /// </summary>
    Sequential
}
