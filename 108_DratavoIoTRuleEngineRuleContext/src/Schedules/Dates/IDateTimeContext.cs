/*
 * Read-only contract exposing a minute-precision date and time as separate integer fields.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules.Dates
{
    public interface IDateTimeContext
    {
        int Year { get; }

        int Month { get; }

        int DayOfMonth { get; }

        int Hour { get; }

        int Minute { get; }
    }

}
