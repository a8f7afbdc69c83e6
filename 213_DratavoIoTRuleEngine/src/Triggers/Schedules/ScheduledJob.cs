using Dratavo.IoT.RuleEngine.JobScheduler.Jobs;
using Dratavo.IoT.RuleEngine.JobScheduler.Triggers;

namespace Dratavo.IoT.RuleEngine.Triggers.Schedules
{
    /// <summary>
    /// ScheduledJob is a class, that makes the connection between
    /// <see cref="IJobTrigger"/> object and the actual <see cref="ScheduledTrigger"/>.
    /// It is initiated when <see cref="IJobTrigger" /> object is ready to be fired.
    /// </summary>
    internal class ScheduledJob : IScheduledJob
    {
        /// <summary>
        /// This back reference is the only route from a scheduler callback to the trigger that owns
        /// this job.
        /// </summary>
        private readonly ScheduledTrigger scheduledTrigger;

        /// <summary>
        /// Constructor takes <see cref="ScheduledTrigger"/> objects as a parameter.
        /// </summary>
        /// <param name="scheduledTrigger">ScheduledTrigger object that implements ITrigger
        /// interface, wich is used by TriggerContext module.</param>
        internal ScheduledJob(ScheduledTrigger scheduledTrigger)
        {
            this.scheduledTrigger = scheduledTrigger;
        }
        /// <summary>
        /// This method is called when trigger is fired - method reports to
        /// <see cref="ScheduledTrigger"/> that the trigger has been fired.
        /// </summary>
        /// <param name="scheduledJobKey">Triggers unique id.</param>
        public void Execute(string scheduledJobKey)
        {
            // The key argument is not used. Each job is bound to exactly one trigger, so the
            // stored reference already identifies it.
            scheduledTrigger.ScheduledJobTriggerFired();
        }
    }
}
