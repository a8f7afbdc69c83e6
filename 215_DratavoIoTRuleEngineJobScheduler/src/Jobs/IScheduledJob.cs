namespace Dratavo.IoT.RuleEngine.JobScheduler.Jobs
{
	/// <summary>
    /// Abstract interface for Job to be scheduled.
    /// </summary>
	public interface IScheduledJob
	{
		/// <summary>
		/// Method to be called when a job is triggered the entry point.
		/// </summary>
		/// <param name="scheduledJobKey">Unique key that was used to create this job</param>
		void Execute(string scheduledJobKey);
	}
}
