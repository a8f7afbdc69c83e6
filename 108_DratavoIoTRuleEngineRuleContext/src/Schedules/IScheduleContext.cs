/*
 * Contract for a schedule: a simple repeating interval plus a start date and time.
 */
using Dratavo.IoT.RuleEngine.RuleContext.Schedules.Dates;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules.Simple;

namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules
{
    public interface IScheduleContext
    {
        ISimpleScheduleContext SimpleScheduleContext { get; }

        IStartDateTimeContext StartDateTimeContext { get; }
    }
}
