using Dratavo.IoT.RuleEngine.JobScheduler;
using Dratavo.IoT.RuleEngine.JobScheduler.Triggers;
using Dratavo.IoT.RuleEngine.Rule;

namespace Dratavo.IoT.RuleEngine.Triggers.Schedules
{
    /// <summary>
    /// The purpose of the <see cref="ScheduledTrigger"/> class is to connect the rule
    /// <see cref="Rule"/> with the scheduler. A <see cref="Rule"/> object typically has
    /// one-to-one relation with its <see cref="ScheduledTrigger"/> object, it is very
    /// rarely the case that a <see cref="Rule"/> object could have several <see cref="ScheduledTrigger"/>
    /// objects.
    /// </summary>
    internal class ScheduledTrigger: Trigger, IScheduledTrigger
    {
        internal ScheduledTrigger(string key, IScheduler scheduler, Schedule schedule)
        {
            TriggerKey = key;

            // The job must exist before CreateTrigger. Passing this from the constructor works
            // here because ScheduledJob only stores the reference.
            var scheduledJob = new ScheduledJob(this);

            // This must be set before the next line, which hands Schedule to the scheduler.
            Schedule = schedule;

            jobTrigger = scheduler.CreateTrigger(scheduledJob, TriggerKey, Schedule);
        }

        public Schedule Schedule { get; }

        private readonly IJobTrigger jobTrigger;

        public override void Start()
        {
            jobTrigger.Start();
        }

        public override void Stop()
        {
            jobTrigger.Stop();
        }

        public override void Delete()
        {
            jobTrigger.Delete();
        }

        internal virtual void ScheduledJobTriggerFired()
        {
            // RuleKey is the trigger key, which Rule sets to its own id. RuleEvalResult stays at
            // its default, NotApplicable.
            var triggerEvent = new RuleFiredEventArgs {RuleKey = TriggerKey};
            OnTriggerFired(triggerEvent);
        }
    }
}
