/*
 * Immutable rule description that pairs a condition context with the transition-rule flag; both
 * are fixed at construction and exposed through IRuleContext.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext
{
    public class RuleContext : IRuleContext
    {
        public RuleContext(IConditionContext conditionContext, bool isTransitionRule)
        {
            ConditionContext = conditionContext;
            IsTransitionRule = isTransitionRule;
        }

        public IConditionContext ConditionContext { get; }

        public bool IsTransitionRule { get; }
    }
}
