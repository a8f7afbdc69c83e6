/*
 * Contract for a rule: its condition plus a flag marking whether it is a transition rule.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext
{
    public interface IRuleContext
    {
        IConditionContext ConditionContext { get; }

        bool IsTransitionRule { get; }
    }
}
