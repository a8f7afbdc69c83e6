/*
 * Wraps one started Quartz scheduler and its group name. Each CreateTrigger call pairs a job, a
 * key and a schedule into a JobTrigger, which schedules nothing until its Start is called.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler
{
	using Jobs;
	using Triggers;

	/// <inheritdoc />
	internal class Scheduler : IScheduler
	{
		internal Scheduler(SchedulerInfo schedulerInfo)
		{
			SchedulerInfo = schedulerInfo;
		}

		internal SchedulerInfo SchedulerInfo { get; }


		/// <inheritdoc />
		public IJobTrigger CreateTrigger(IScheduledJob job, string jobKey,Schedule schedule)
		{
			var jobInfo = new JobInfo(job,jobKey, schedule);
			return new JobTrigger(SchedulerInfo, jobInfo);
		}

		/// <inheritdoc />
		public void ShutDown()
		{
			SchedulerInfo.QuartzScheduler.Shutdown();
		}
	}
}
