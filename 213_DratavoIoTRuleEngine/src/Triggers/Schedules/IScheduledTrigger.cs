/*
 * Describes a trigger that also exposes a Schedule from the job scheduler.
 */
using Dratavo.IoT.RuleEngine.JobScheduler;

namespace Dratavo.IoT.RuleEngine.Triggers.Schedules
{
    internal interface IScheduledTrigger : ITrigger
    {
        Schedule Schedule { get; }
    }
}
