/*
 * Bundles the three parts of a rule's condition (an expression tree, a schedule and an event) into
 * one immutable holder that is read through IConditionContext.
 */
using Dratavo.IoT.RuleEngine.RuleContext.Expressions;
using Dratavo.IoT.RuleEngine.RuleContext.Events;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules;

namespace Dratavo.IoT.RuleEngine.RuleContext
{
    public class ConditionContext: IConditionContext
    {
        /// <summary>
        /// Each argument is stored as given; a null part is kept as null and returned unchanged by
        /// its getter.
        /// </summary>
        public ConditionContext(IExpressionContext expressionContext, IScheduleContext scheduleContext, IEventContext eventContext)
        {
            ExpressionContext = expressionContext;
            ScheduleContext = scheduleContext;
            EventContext = eventContext;
        }

        public IExpressionContext ExpressionContext { get; }

        public IScheduleContext ScheduleContext { get; }

        public IEventContext EventContext { get; }
    }
}
