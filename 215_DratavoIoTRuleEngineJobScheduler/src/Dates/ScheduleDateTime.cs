/*
 * Holds a fixed calendar date and time of day that serves as a schedule's start point. Each field
 * is range-checked with the Quartz date validators before it is stored.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler.Dates
{
	using Quartz;

	/// <inheritdoc />
	public class ScheduleDateTime : IDateTime
	{
		internal ScheduleDateTime(int year, int month, int dayOfMonth, int hour, int minute, int second)
		{
			// All checks run before any property is set, so an out-of-range field throws and no
			// half-filled instance is returned.
			DateBuilder.ValidateYear(year);
			DateBuilder.ValidateMonth(month);
			DateBuilder.ValidateDayOfMonth(dayOfMonth);
			DateBuilder.ValidateHour(hour);
			DateBuilder.ValidateMinute(minute);
			DateBuilder.ValidateSecond(second);

			Year = year;
			Month = month;
			DayOfMonth = dayOfMonth;

			Hour = hour;
			Minute = minute;
			Second = second;
		}

		/// <inheritdoc />
		public int Hour { get; }

		/// <inheritdoc />
		public int Minute { get; }

		/// <inheritdoc />
		public int Second { get; }

		/// <inheritdoc />
		public int DayOfMonth { get; }

		/// <inheritdoc />
		public int Month { get; }

		/// <inheritdoc />
		public int Year { get; }
	}
}
