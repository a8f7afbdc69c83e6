/*
 * Read-only contract grouping what a rule's condition consists of: an expression tree, a schedule
 * and an event, each exposed through its own interface.
 */
using Dratavo.IoT.RuleEngine.RuleContext.Expressions;
using Dratavo.IoT.RuleEngine.RuleContext.Events;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules;

namespace Dratavo.IoT.RuleEngine.RuleContext
{
    public interface IConditionContext
    {
        IExpressionContext ExpressionContext { get; }

        IScheduleContext ScheduleContext { get; }

        IEventContext EventContext { get; }
    }
}
