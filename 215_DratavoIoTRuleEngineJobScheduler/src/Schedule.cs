namespace Dratavo.IoT.RuleEngine.JobScheduler
{
	using Quartz;

	using SimplePeriodic;
	using Dates;

	/// <summary>
    /// Abstract class scheduling triggering a job
    /// </summary>
	public abstract class Schedule
	{
		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency of a certain <paramref name="frequency"/> in number of seconds.
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of seconds</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInSeconds(int frequency)
		{
			// Omitting repeatCount leaves it null, which makes the job repeat forever. Omitting
			// startDateTime leaves the trigger's start time unset. A frequency of zero or less
			// drops the periodic part, so neither the interval nor any repeat count is used.
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Seconds);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency of a certain <paramref name="frequency"/> in number of seconds starting from the <paramref name="startDateTime"/>
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of seconds</param>
		/// <param name="startDateTime">Date and Time to start triggering at</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInSeconds(int frequency, ScheduleDateTime startDateTime)
		{
			// startDateTime is read as a UTC wall-clock time when the trigger is built, not as
			// local time.
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Seconds, startDateTime);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency based on a certain <paramref name="frequency"/> in number of seconds and will stop triggering after <paramref name="repeatCount"/> number of times.
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of seconds</param>
		/// <param name="repeatCount">Number of times to be triggered. Count should be set to 0 for infinite looping</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInSeconds(int frequency, int repeatCount)
		{
			// repeatCount is passed to Quartz unchanged. Only the overloads that omit it give an
			// endless repeat.
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Seconds, repeatCount);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency of a certain <paramref name="frequency"/> in number of seconds and will stop triggering after <paramref name="repeatCount"/> number of times. The job will be triggered startig from the <paramref name="startDateTime"/>.
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of seconds</param>
		/// <param name="repeatCount">Number of times to be triggered. Count should be set to 0 for infinite looping</param>
		/// <param name="startDateTime">Date and Time to start triggering at</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInSeconds(int frequency, int repeatCount, ScheduleDateTime startDateTime)
		{
			// No checks are made here on frequency or repeatCount. The values are only stored
			// until CreateTrigger builds the Quartz trigger.
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Seconds, repeatCount, startDateTime);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency of a certain <paramref name="frequency"/> in number of minutes
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of minutes</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInMinutes(int frequency)
		{
			// The minute overloads differ from the seconds ones only in the unit. A frequency of 5
			// gives an interval of 5 minutes, that is 300 seconds.
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Minutes);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency of a certain <paramref name="frequency"/> in number of minutes starting from the <paramref name="startDateTime"/>
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of minutes</param>
		/// <param name="startDateTime">Date and Time to start triggering at</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInMinutes(int frequency, ScheduleDateTime startDateTime)
		{
			// With a start time, the first firing waits for that UTC moment and later firings
			// follow at the minute interval.
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Minutes, startDateTime);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency based on a certain <paramref name="frequency"/> in number of minutes and will stop triggering after <paramref name="repeatCount"/> number of times.
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of minutes</param>
		/// <param name="repeatCount">Number of times to be triggered. Count should be set to 0 for infinite looping</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInMinutes(int frequency, int repeatCount)
		{
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Minutes, repeatCount);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency of a certain <paramref name="frequency"/> in number of minutes and will stop triggering after <paramref name="repeatCount"/> number of times, starting from the <paramref name="startDateTime"/>
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of minutes</param>
		/// <param name="repeatCount">Number of times to be triggered. Count should be set to 0 for infinite looping</param>
		/// <param name="startDateTime">Date and Time to start triggering at</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInMinutes(int frequency, int repeatCount, ScheduleDateTime startDateTime)
		{
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Minutes, repeatCount, startDateTime);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency of a certain <paramref name="frequency"/> in number of hours
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of hours</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInHours(int frequency)
		{
			// The hour overloads work the same way. A frequency of 2 gives an interval of 2 hours,
			// that is 7200 seconds.
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Hours);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency of a certain <paramref name="frequency"/> in number of hours starting from the <paramref name="startDateTime"/>
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of hours</param>
		/// <param name="startDateTime">Date and Time to start triggering at</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInHours(int frequency, ScheduleDateTime startDateTime)
		{
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Hours, startDateTime);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency based on a certain <paramref name="frequency"/> in number of hours and will stop triggering after <paramref name="repeatCount"/> number of times.
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of hours</param>
		/// <param name="repeatCount">Number of times to be triggered. Count should be set to 0 for infinite looping</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInHours(int frequency, int repeatCount)
		{
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Hours, repeatCount);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Creates an instance of <see cref="Schedule"/> which will trigger at a simple periodic frequency based on a certain <paramref name="frequency"/> in number of hours and will stop triggering after <paramref name="repeatCount"/> number of times, starting from the <paramref name="startDateTime"/>.
		/// </summary>
		/// <param name="frequency">The frequency of triggering in number of hours</param>
		/// <param name="repeatCount">Number of times to be triggered. Count should be set to 0 for infinite looping</param>
		/// <param name="startDateTime">Date and Time to start triggering at</param>
		/// <returns>SimplePeriodicSchedule</returns>
		public static Schedule SimplePeriodicInHours(int frequency, int repeatCount, ScheduleDateTime startDateTime)
		{
			var simplePeriodicSchedule = new SimplePeriodicSchedule(frequency, SimplePeriodicInterval.Hours, repeatCount, startDateTime);
			return simplePeriodicSchedule;
		}

		/// <summary>
		/// Called once per JobTrigger, with the scheduler's group and a trigger name built from the
		/// job key. Because the member is internal abstract, subclasses can only live in this
		/// assembly. A Schedule keeps no trigger itself, so one instance can back several job
		/// triggers.
		/// </summary>
		internal abstract ITrigger CreateTrigger(string quartzGroupName, string quartzTriggerKey);
	}
}
