/*
 * Abstract base that stores the integer frequency shared by the hourly and minutely schedules; a
 * zero or negative value is kept as given.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules.Simple
{
    public abstract class SimpleScheduleContext : ISimpleScheduleContext
    {
        protected SimpleScheduleContext(int frequency)
        {
            Frequency = frequency;
        }

        public int Frequency { get; }
    }
}
