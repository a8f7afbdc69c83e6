using Dratavo.IoT.RuleEngine.ContextProcessor;
using Dratavo.IoT.RuleEngine.JobScheduler;
using Dratavo.IoT.RuleEngine.Rule;
using Dratavo.IoT.RuleEngine.RuleContext;
using Dratavo.IoT.RuleEngine.Triggers;
using System.Collections.Generic;

namespace Dratavo.IoT.RuleEngine
{
    /// <summary>
    /// TriggerEngine is responsible for scheduling the rule execution and providing
    /// with all the utility functions that are needed to add and manage the rules.
    /// </summary>
    public class TriggerEngine
    {
        /// <summary>
        /// Every rule created by this engine gets its triggers from this one factory, so they all
        /// share one scheduler.
        /// </summary>
        private readonly ITriggerFactory triggerFactory;

        /// <summary>
        /// TriggerEngine class constructor. It initializes a scheduler and a trigger factory.
        /// </summary>
        public TriggerEngine()
        {
            // One scheduler per engine instance, created once here and never replaced.
            IScheduler scheduler = SchedulerFactory.CreateScheduler();
            triggerFactory = new TriggerFactory(scheduler);
        }

        /// <summary>
        /// This method converts IRuleContext object into runnable IRule object.
        /// </summary>
        /// <param name="id"> Unique id of the rule.</param>
        /// <param name="ruleContext">Context of the rule.</param>
        /// <param name="timeZoneId">Rule's timezone.If this is null, takes the TargetUser's timezone.</param>
        /// <param name="timeIntervals">List of timeIntervals.</param>
        /// <returns></returns>
        public IRule CreateRule(string id, IRuleContext ruleContext,
            string timeZoneId = null, List<TimeInterval> timeIntervals = null)
        {
            // This throws when the condition has no expression, schedule or event, or has both a
            // schedule and an event. The returned rule is not started until Start is called.
            return ruleContext.Process(triggerFactory, id, timeZoneId, timeIntervals);
        }
    }
}
