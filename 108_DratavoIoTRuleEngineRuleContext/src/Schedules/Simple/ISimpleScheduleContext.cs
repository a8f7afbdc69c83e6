/*
 * Contract for a repeating schedule described by one integer frequency.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules.Simple
{
    public interface ISimpleScheduleContext
    {
        int Frequency { get; }
    }
}
