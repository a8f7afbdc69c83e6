/*
 * Binds one caller job to Quartz. The constructor derives the job and trigger names from the
 * caller's key with fixed prefixes in the scheduler's group, builds a job detail that holds this
 * object, and asks the schedule for the trigger. Start registers the pair the first time and
 * resumes it afterwards. Stop pauses and Delete removes by job key. On each firing, QuartzJob
 * fetches this object and TriggerFired passes the key to the caller's job.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler.Triggers
{
	using Jobs;
	using Quartz;

	internal class JobTrigger : IJobTrigger
	{
		internal static readonly string JobNamePrefix = "dratavo_rules_job_";
		internal static readonly string TriggerNamePrefix = "dratavo_rules_trigger_";
		internal static readonly string DataMapTriggerKey = "scheduled_trigger";

		private readonly SchedulerInfo schedulerInfo;
		private readonly JobInfo jobInfo;
		private readonly string quartzJobName;
		private readonly JobKey quartzJobKey;
		private readonly IJobDetail quartzJob;
		private readonly ITrigger quartzTrigger;

		internal JobTrigger(SchedulerInfo schedulerInfo, JobInfo jobInfo)
		{
			this.schedulerInfo = schedulerInfo;
			this.jobInfo = jobInfo;
			quartzJobName = JobNamePrefix + jobInfo.JobKey;
			var quartzTriggerName = TriggerNamePrefix + jobInfo.JobKey;
			quartzJobKey = new JobKey(quartzJobName, this.schedulerInfo.QuartzGroupName);
			quartzJob = CreateJob();
			quartzTrigger = this.jobInfo.Schedule.CreateTrigger(this.schedulerInfo.QuartzGroupName, quartzTriggerName);
		}

		/// <inheritdoc />
		public string Key => jobInfo.JobKey;

		/// <inheritdoc />
		public void Start()
		{
			// The existence check picks the path: a job key already known to Quartz is resumed
			// rather than scheduled a second time.
			if (schedulerInfo.QuartzScheduler.CheckExists(quartzJobKey))
			{
				schedulerInfo.QuartzScheduler.ResumeJob(quartzJobKey);
			}
			else
			{
				schedulerInfo.QuartzScheduler.ScheduleJob(quartzJob, quartzTrigger);
			}
		}

		/// <inheritdoc />
		public void Stop()
		{
			schedulerInfo.QuartzScheduler.PauseJob(quartzJobKey);
		}

		/// <inheritdoc />
		public void Delete()
		{
			schedulerInfo.QuartzScheduler.DeleteJob(quartzJobKey);
		}

		internal void TriggerFired()
		{
			jobInfo.Job.Execute(jobInfo.JobKey);
		}

		private IJobDetail CreateJob()
		{
			var jobBuilder = JobBuilder.Create<QuartzJob>();
			jobBuilder.WithIdentity(quartzJobName, schedulerInfo.QuartzGroupName);
			var jobDetail = jobBuilder.Build();
			jobDetail.JobDataMap.Put(DataMapTriggerKey, this);
			return jobDetail;
		}
	}
}
