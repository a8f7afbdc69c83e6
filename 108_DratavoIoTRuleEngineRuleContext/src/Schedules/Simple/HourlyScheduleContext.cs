/*
 * Simple schedule of the hourly kind; only its type tells it apart, while the frequency lives in
 * the base.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules.Simple
{
    public class HourlyScheduleContext : SimpleScheduleContext, IHourlyScheduleContext
    {
        public HourlyScheduleContext(int frequency) : base(frequency)
        {
        }
    }
}
