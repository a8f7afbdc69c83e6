/*
 * Records debug output for one condition: its expression tree plus then and else rule traces that
 * inherit the parent rule's truth flag.
 */
using Dratavo.IoT.ManagementServer.Rules.Engine2;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class ConditionDebug
{
    public RuleDebug elseBlock;

    public ExpressionDebugTree expressionDebugTree = new();

    public RuleDebug parent;

    public RuleDebug thenBlock;

    /// <summary>
    /// Requires parent, which RuleDebug.AddCondition sets; a parent flag of false with an argument
    /// of true gives false.
    /// </summary>
    public RuleDebug AddThen(bool parentIsTrue)
    {
        parentIsTrue = parentIsTrue && parent.parentIsTrue;
        thenBlock = new RuleDebug { parentIsTrue = parentIsTrue };
        return thenBlock;
    }

    public RuleDebug AddElse(bool parentIsTrue)
    {
        parentIsTrue = parentIsTrue && parent.parentIsTrue;
        elseBlock = new RuleDebug { parentIsTrue = parentIsTrue };
        return elseBlock;
    }
}
