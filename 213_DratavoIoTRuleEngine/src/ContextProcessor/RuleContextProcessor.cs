/*
 * Turns a rule context into a Rule. The condition context is converted into a RuleCondition first
 * and handed to the Rule constructor, together with the trigger factory, id, time zone and time
 * intervals; the constructor then creates the triggers.
 */
using Dratavo.IoT.RuleEngine.Rule;
using Dratavo.IoT.RuleEngine.RuleContext;
using Dratavo.IoT.RuleEngine.Triggers;
using System;
using System.Collections.Generic;
using Dratavo.IoT.RuleEngine.RuleContext.Events;

namespace Dratavo.IoT.RuleEngine.ContextProcessor
{
    /// <summary>
    /// An extension class used to convert IRuleContext type into IRule.
    /// </summary>
    internal static class RuleContextProcessor
    {
        internal static Rule.Rule Process(this IRuleContext context, ITriggerFactory factory, string ruleId,
            string timeZoneId = null, List<TimeInterval> timeIntervals = null)
        {
            RuleCondition ruleCondition = context.ConditionContext.Process();
            return new Rule.Rule(ruleId, factory, ruleCondition, context.IsTransitionRule, timeZoneId, timeIntervals);
        }

        internal static RuleCondition Process(this IConditionContext context)
        {
            var expression = context.ExpressionContext?.Process();
            var schedule = context.ScheduleContext?.Process();
            var events = context.EventContext;

            // At least one of expression, schedule or event must be present, and schedule and
            // event exclude each other, though an expression may be combined with either. The
            // event context is kept only as a boolean flag.
            if (expression == null && schedule == null && events == null)
            {
                throw new ArgumentNullException();
            }

            if (schedule != null && events != null)
            {
                throw new ArgumentException("A rule cannot be triggered on both a schedule and an event");
            }

            return new RuleCondition(expression, schedule, events != null);
        }
    }
}
