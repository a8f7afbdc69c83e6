namespace Dratavo.IoT.RuleEngine.JobScheduler
{
	using Jobs;
	using Triggers;

	/// <summary>
    /// Interface that abstracts a job scheduler
    /// </summary>
	public interface IScheduler
	{
		/// <summary>
		/// Creates an <paramref name="job"/> with a key <paramref name="jobKey"/> to be scheduled according to the <paramref name="schedule"/>
		/// </summary>
		/// <param name="job">That should be triggered at scheduled time</param>
		/// <param name="jobKey">that exactly identifies job</param>
		/// <param name="schedule">At which the job should be run</param>
		/// <returns>A job trigger object <see cref="IJobTrigger"/> that allows controlling the scheduling of the job</returns>
		IJobTrigger CreateTrigger(IScheduledJob job,string jobKey,Schedule schedule);

		/// <summary>
		/// Shuts down the underlying scheduler.
		/// </summary>
		void ShutDown();
	}
}
