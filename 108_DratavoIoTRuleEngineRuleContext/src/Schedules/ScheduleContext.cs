/*
 * Immutable schedule that pairs a simple interval context, such as an hourly or minutely one, with
 * a start date-time context.
 */
using Dratavo.IoT.RuleEngine.RuleContext.Schedules.Simple;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules.Dates;

namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules
{
    public class ScheduleContext : IScheduleContext
    {
        /// <summary>
        /// Both parts are stored as given; neither is validated or checked against the other here.
        /// </summary>
        public ScheduleContext(ISimpleScheduleContext simpleScheduleContext, IStartDateTimeContext startDateTimeContext)
        {
            SimpleScheduleContext = simpleScheduleContext;
            StartDateTimeContext = startDateTimeContext;
        }

        public ISimpleScheduleContext SimpleScheduleContext { get; }

        public IStartDateTimeContext StartDateTimeContext { get; }
    }
}
