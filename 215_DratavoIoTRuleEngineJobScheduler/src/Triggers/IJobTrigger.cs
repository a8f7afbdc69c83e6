namespace Dratavo.IoT.RuleEngine.JobScheduler.Triggers
{
	/// <summary>
    /// Interface that represents a Trigger object created for a <see cref="Jobs.IScheduledJob"/>
    /// </summary>
	public interface IJobTrigger
	{
		/// <summary>
		/// The unique key that identifies this Job
		/// </summary>
		string Key { get; }

		/// <summary>
		/// Method to start the schedule of the job. This can be invoked on a trigger that is stopped or that is created by another scheduler to start the schedule.
		/// </summary>
		void Start();

		/// <summary>
		/// Method to stop the schedule of a job. This is a reversible action on a trigger, if needed the schedule can be resumed by calling <see cref="Start"/>.
		/// </summary>
		void Stop();

		/// <summary>
		/// Method to stop the schedule of a trigger. This operation is irreversible, the trigger cannot be resumed and resource clean up is performed.
		/// </summary>
		void Delete();
	}
}
