/*
 * Abstract base holding a point in the calendar, split into year, month, day, hour and minute
 * integers.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Schedules.Dates
{
    public abstract class DateTimeContext : IDateTimeContext
    {
        /// <summary>
        /// Values are stored without range checks, so a month of 13 or a minute of 75 is kept as
        /// given.
        /// </summary>
        protected DateTimeContext(int year, int month, int dayOfMonth, int hour, int minute)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
            Hour = hour;
            Minute = minute;
        }

        public int Year { get; }

        public int Month { get; }

        public int DayOfMonth { get; }

        public int Hour { get; }

        public int Minute { get; }
    }
}
