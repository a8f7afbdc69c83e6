/*
 * Converts an optional ScheduleDateTime into a start instant on a Quartz trigger builder. A null
 * value leaves the builder's start untouched.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler.SimplePeriodic
{
	using System;

	using Dates;
	using Quartz;

	internal static class TriggerBuilderExtensions
	{
		internal static void SetStartDateTime(this TriggerBuilder triggerBuilder, ScheduleDateTime startDateTime)
		{
			if (startDateTime != null)
			{
				// The fields are read as UTC wall-clock values, so hour 9 starts at 09:00 UTC
				// whatever the machine's local zone.
				var dateBuilder = DateBuilder.NewDateInTimeZone(TimeZoneInfo.Utc);
				dateBuilder.InYear(startDateTime.Year);
				dateBuilder.InMonthOnDay(startDateTime.Month, startDateTime.DayOfMonth);
				dateBuilder.AtHourMinuteAndSecond(startDateTime.Hour, startDateTime.Minute, startDateTime.Second);
				triggerBuilder.StartAt(dateBuilder.Build());
			}
		}
	}
}
