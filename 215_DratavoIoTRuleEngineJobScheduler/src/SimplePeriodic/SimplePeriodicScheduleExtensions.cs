/*
 * Map the schedule's values onto Quartz's SimpleScheduleBuilder. A nullable repeat count chooses
 * between a fixed count and endless repetition, and the interval unit picks the matching interval
 * method.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler.SimplePeriodic
{
	using Quartz;

	internal static class SimplePeriodicScheduleExtensions
	{
		internal static void SetRepetitions(this SimpleScheduleBuilder simpleScheduleBuilder,int ? repeatCount)
        {
            // Quartz counts repeats after the first firing, so a value of 3 gives four firings in
            // total and 0 gives a single firing.
            if (repeatCount.HasValue)
            {
                simpleScheduleBuilder.WithRepeatCount(repeatCount.Value);
            }
            else
            {
                simpleScheduleBuilder.RepeatForever();
            }
        }

        internal static void SetIntervalFrequency(this SimpleScheduleBuilder simpleScheduleBuilder, int frequency, SimplePeriodicInterval intervalType)
        {
            switch (intervalType)
            {
	            case SimplePeriodicInterval.Seconds:
		            simpleScheduleBuilder.WithIntervalInSeconds(frequency);
		            break;
	            case SimplePeriodicInterval.Minutes:
		            simpleScheduleBuilder.WithIntervalInMinutes(frequency);
		            break;
	            case SimplePeriodicInterval.Hours:
		            simpleScheduleBuilder.WithIntervalInHours(frequency);
		            break;
            }
        }
	}
}
