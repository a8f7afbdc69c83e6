using System.Collections.Generic;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;
using Dratavo.IoT.RuleEngine.JobScheduler;
using Dratavo.IoT.RuleEngine.Rule;
using Dratavo.IoT.RuleEngine.Triggers.Expressions;
using Dratavo.IoT.RuleEngine.Triggers.Schedules;

namespace Dratavo.IoT.RuleEngine.Triggers
{
    /// <summary>
    /// Builds the two trigger kinds. Scheduled triggers need only an id and a schedule. Expression
    /// triggers are tied to their parent rule. Their time zone and time intervals are optional and
    /// default to null when omitted.
    /// </summary>
    internal interface ITriggerFactory
    {
        /// <summary>
        /// Creates a scheduled trigger
        /// </summary>
        /// <param name="id">id of the trigger</param>
        /// <param name="schedule">schedule to add to the trigger</param>
        /// <returns>instance of <see cref="ScheduledTrigger"/></returns>
        IScheduledTrigger CreateScheduledTrigger(string id, Schedule schedule);

        /// <summary>
        /// Creates a trigger from expression for event activation
        /// </summary>
        /// <param name="rule">parent rule of the trigger </param>
        /// <param name="expression">expression to keep on monitoring</param>
        /// <param name="timeZoneId">timeZoneId to calculate the offset(if any)</param>
        /// <param name="timeIntervals">validity of the time intervals</param>
        /// <returns>instance of <see cref="ExpressionTrigger"/></returns>
        IExpressionTrigger CreateExpressionTrigger(IRule rule, IExpression expression, string timeZoneId = null,
            List<TimeInterval> timeIntervals = null);
    }
}
