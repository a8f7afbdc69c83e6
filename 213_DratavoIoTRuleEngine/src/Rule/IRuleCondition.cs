using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;
using Dratavo.IoT.RuleEngine.JobScheduler;

namespace Dratavo.IoT.RuleEngine.Rule
{
    /// <summary>
    /// IRuleCondition interface is the main interface that defines the rule condition type.
    /// It is separated from RuleCondition class, so that it will be possible to
    /// re-structure the RuleCondition class in the future.
    /// </summary>
    public interface IRuleCondition
    {
        /// IRuleCondition class`s properties
        IExpression Expression { get; }
        /// <summary>
        /// For conditions built by RuleContextProcessor, Schedule is never set together with
        /// IsEventTriggered.
        /// </summary>
        Schedule Schedule { get; }
        bool IsEventTriggered { get; }
    }
}
