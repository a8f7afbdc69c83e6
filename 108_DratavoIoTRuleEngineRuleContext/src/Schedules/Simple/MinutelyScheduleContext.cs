/*
 * Simple schedule of the minutely kind; only its type tells it apart, while the frequency lives in
 * the base.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules.Simple
{
    public class MinutelyScheduleContext : SimpleScheduleContext, IMinutelyScheduleContext
    {
        public MinutelyScheduleContext(int frequency) : base(frequency)
        {
        }
    }
}
