/*
 * Turns a frequency, a unit, an optional repeat count and an optional UTC start into a Quartz
 * trigger. The constructors chain, so each optional value is set only by the overloads that take
 * it and otherwise stays null. CreateTrigger names the trigger within the given group, attaches a
 * repeating simple schedule only for a positive frequency, and then applies the start time.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler.SimplePeriodic
{
	using Dates;
	using Quartz;

	internal sealed class SimplePeriodicSchedule : Schedule
	{
		private readonly int frequency;
		private readonly SimplePeriodicInterval intervalType;
		/// <summary>
		/// Nullable so that "not given" can be told apart from 0; null later means the trigger
		/// repeats without end.
		/// </summary>
		private readonly int ? repeatCount;
		private readonly ScheduleDateTime startDateTime;

		internal SimplePeriodicSchedule(int frequency, SimplePeriodicInterval intervalType)
		{
			this.frequency = frequency;
			this.intervalType = intervalType;
		}

		internal SimplePeriodicSchedule(int frequency, SimplePeriodicInterval intervalType, ScheduleDateTime startDateTime)
			: this(frequency, intervalType)
		{
			this.startDateTime = startDateTime;
		}

		internal SimplePeriodicSchedule(int frequency, SimplePeriodicInterval intervalType, int repeatCount)
			: this(frequency, intervalType)
		{
			this.repeatCount = repeatCount;
		}

		internal SimplePeriodicSchedule(int frequency, SimplePeriodicInterval intervalType, int repeatCount, ScheduleDateTime startDateTime)
			: this(frequency, intervalType, repeatCount)
		{
			this.startDateTime = startDateTime;
		}

		internal override ITrigger CreateTrigger(string quartzGroupName,string quartzTriggerKey)
		{
			var triggerBuilder = TriggerBuilder.Create().WithIdentity(quartzTriggerKey, quartzGroupName);

			// With a frequency of zero or below, no schedule is attached, so Quartz's default
			// simple schedule applies and the trigger fires once.
			if (frequency > 0)
			{
				var simpleScheduleBuilder = SimpleScheduleBuilder.Create();
				simpleScheduleBuilder.SetIntervalFrequency(frequency, intervalType);
				simpleScheduleBuilder.SetRepetitions(repeatCount);
				triggerBuilder.WithSchedule(simpleScheduleBuilder);
			}

			triggerBuilder.SetStartDateTime(startDateTime);

			return triggerBuilder.Build();
		}

	}
}
