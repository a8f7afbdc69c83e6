/*
 * Quartz entry point that hands each firing back to the JobTrigger stored in the job's data map.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler.Jobs
{
	using Quartz;
    using Triggers;

    internal class QuartzJob : IJob
	{
		public void Execute(IJobExecutionContext context)
		{
			var jobTrigger = (JobTrigger)context.MergedJobDataMap[JobTrigger.DataMapTriggerKey];
			jobTrigger.TriggerFired();
		}
	}
}
