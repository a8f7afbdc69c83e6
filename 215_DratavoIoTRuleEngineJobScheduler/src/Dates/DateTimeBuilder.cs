namespace Dratavo.IoT.RuleEngine.JobScheduler.Dates
{
	/// <summary>
    /// Static class to generate Date and time for immediate triggering of a job
    /// </summary>
	public static class DateTimeBuilder
	{
		/// <summary>
		/// Generates a Date and time <see cref="IDateTime"/> for immediate triggering of a job
		/// </summary>
		/// <param name="year">Year of the job</param>
		/// <param name="month">Month of the job</param>
		/// <param name="dateOfMonth">Day of the month of the job</param>
		/// <param name="hour">Hour for the job</param>
		/// <param name="minute">Minute for the job</param>
		/// <param name="second">Second for the job</param>
		/// <returns>Returns Date and time for immediate triggering of a job</returns>
		public static ScheduleDateTime DateTime(int year, int month, int dateOfMonth, int hour, int minute, int second)
		{
			// Every overload ends in the ScheduleDateTime constructor, which validates each field
			// and throws on an out-of-range value. A month of 13 or an hour of 24 fails here,
			// before any trigger exists.
			var dateTime=new ScheduleDateTime(year, month, dateOfMonth, hour, minute, second);
			return dateTime;
		}

		/// <summary>
		/// Generates a Date and time <see cref="IDateTime"/> for immediate triggering of a job
		/// </summary>
		/// <param name="year">Year of the job</param>
		/// <param name="month">Month of the job</param>
		/// <param name="dateOfMonth">Day of the month of the job</param>
		/// <param name="hour">Hour for the job</param>
		/// <param name="minute">Minute for the job</param>
		/// <returns>Returns Date and time for immediate triggering of a job</returns>
		public static ScheduleDateTime DateTime(int year, int month, int dateOfMonth, int hour, int minute)
		{
			// Seconds are set to zero: hour 14 and minute 30 give 14:30:00, read as UTC when the
			// trigger is built.
			var dateTime=new ScheduleDateTime(year, month, dateOfMonth, hour, minute, 0);
			return dateTime;
		}

		/// <summary>
		/// Generates a Date and time <see cref="IDateTime"/> for immediate triggering of a job
		/// </summary>
		/// <param name="year">Year of the job</param>
		/// <param name="month">Month of the job</param>
		/// <param name="dateOfMonth">Day of the month of the job</param>
		/// <param name="hour">Hour for the job</param>
		/// <returns>Returns Date and time for immediate triggering of a job</returns>
		public static ScheduleDateTime DateTime(int year, int month, int dateOfMonth, int hour)
		{
			// Minutes and seconds are set to zero: hour 14 gives 14:00:00 UTC.
			var dateTime=new ScheduleDateTime(year, month, dateOfMonth, hour, 0, 0);
			return dateTime;
		}

		/// <summary>
		/// Generates a Date and time <see cref="IDateTime"/> for immediate triggering of a job
		/// </summary>
		/// <param name="year">Year of the job</param>
		/// <param name="month">Month of the job</param>
		/// <param name="dateOfMonth">Day of the month of the job</param>
		/// <returns>Returns Date and time for immediate triggering of a job</returns>
		public static ScheduleDateTime Date(int year, int month, int dateOfMonth)
		{
			// The time is set to midnight: the given day starting at 00:00:00 UTC. The day is only
			// checked against the range 1 to 31, not against the length of the month.
			var dateTime=new ScheduleDateTime(year, month, dateOfMonth, 0, 0, 0);
			return dateTime;
		}
	}
}
