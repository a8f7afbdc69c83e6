using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;
using Dratavo.IoT.RuleEngine.JobScheduler;

namespace Dratavo.IoT.RuleEngine.Rule
{
    /// <summary>
    /// Rule condition is a container class of nullable field instances of
    /// schedule and expression, together with a flag that marks the
    /// condition as triggered on an event.
    /// </summary>
    internal class RuleCondition : IRuleCondition
    {
        /// <summary>
        /// Rule condition's class constructor takes as arguments a
        /// schedule, an expression and the event flag.
        /// </summary>
        /// <param name="expression"> Expression type for Rule condition.</param>
        /// <param name="schedule"> Schedule type for Rule condition.</param>
        /// <param name="isEventTriggered"> Indicates that the rule is triggered on an event.</param>
        internal RuleCondition(IExpression expression, Schedule schedule, bool isEventTriggered)
        {
            // Any combination is accepted here. RuleContextProcessor.Process enforces at least one
            // source and never a schedule together with an event.
            Expression = expression;
            Schedule = schedule;
            // Only a flag is kept. Firing on an event comes from an outside call to
            // Rule.TriggerEvent.
            IsEventTriggered = isEventTriggered;
        }

        /// <summary>
        /// A property type of expression that returns expression object.
        /// </summary>
        public IExpression Expression { get; }
        /// <summary>
        /// A property type of schedule that returns schedule object.
        /// </summary>
        public Schedule Schedule { get; }
        /// <summary>
        /// A property type of event that is used to identify event type condition.
        /// </summary>
        public bool IsEventTriggered { get; }
    }
}
