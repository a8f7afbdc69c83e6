using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;
using Dratavo.IoT.RuleEngine.JobScheduler;
using Dratavo.IoT.RuleEngine.Rule;
using Dratavo.IoT.RuleEngine.Triggers.Expressions;
using Dratavo.IoT.RuleEngine.Triggers.Schedules;
using System.Collections.Generic;

namespace Dratavo.IoT.RuleEngine.Triggers
{
    /// <summary>
    /// TriggerFactory is respobile for creatig IScheduledTrigger and IExpressionTrigger
    /// triggers/jobs and inquip them.
    /// </summary>
    internal class TriggerFactory : ITriggerFactory
    {
        /// <summary>
        /// Every scheduled trigger made by this factory registers its job on this same scheduler.
        /// </summary>
        private readonly IScheduler scheduler;

        /// <summary>
        /// Constructor takes an IScheduler to it.
        /// </summary>
        /// <param name="scheduler"> an implementation of a scheduler.</param>
        internal TriggerFactory(IScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        /// <summary>
        /// Method creates a new IScheduledTrigger object and returns it.
        /// </summary>
        /// <param name="id"> Id of the trigger(key).</param>
        /// <param name="schedule"> Schedule cotains data about the time.</param>
        /// <returns></returns>
        public IScheduledTrigger CreateScheduledTrigger(string id, Schedule schedule)
        {
            // The id becomes the trigger key. That key names the scheduler job and comes back as
            // RuleKey when the trigger fires. The job is registered with the scheduler as soon as
            // the trigger is built, but it does not fire before Start.
            return new ScheduledTrigger(id, scheduler, schedule);
        }

        /// <summary>
        /// Method creates a new IExpressionTrigger object and returns it.
        /// </summary>
        /// <param name="rule">Every trigger is connected to a specific rule.</param>
        /// <param name="expression"> Expression contains data about the task.</param>
        /// <param name="timeZoneId"> Trigger execute time/timezone.</param>
        /// <param name="timeIntervals">List of <see cref="TimeInterval"/>. The trigger
        /// is only executed during this time.</param>
        /// <returns></returns>
        public IExpressionTrigger CreateExpressionTrigger(IRule rule, IExpression expression,
            string timeZoneId = null, List<TimeInterval> timeIntervals = null)
        {
            // A null time zone or interval list is passed through unchanged. The trigger keeps the
            // rule itself, not a copy of its fields.
            return new ExpressionTrigger(rule, expression, timeZoneId, timeIntervals);
        }
    }
}
