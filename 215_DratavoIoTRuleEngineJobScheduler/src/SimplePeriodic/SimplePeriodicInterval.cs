namespace Dratavo.IoT.RuleEngine.JobScheduler.SimplePeriodic
{
	/// <summary>
    /// Enumeration for <see cref="SimplePeriodicSchedule"/>
    /// </summary>
	public enum SimplePeriodicInterval
	{
		/// <summary>
		/// Schedule with seconds
		/// </summary>
		Seconds,
		/// <summary>
		/// Schedule with minutes
		/// </summary>
		Minutes,
		/// <summary>
		/// Schedule with hours
		/// </summary>
		Hours
	}
}
