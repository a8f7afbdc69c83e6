/*
 * Marks a date-time context as a schedule's start point; it adds no state beyond the base fields.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules.Dates
{
    public class StartDateTimeContext : DateTimeContext, IStartDateTimeContext
    {
        public StartDateTimeContext(int year, int month, int dayOfMonth, int hour, int minute) : base(year, month, dayOfMonth, hour, minute)
        {
        }
    }
}
