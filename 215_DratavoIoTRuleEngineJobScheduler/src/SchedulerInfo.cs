/*
 * State shared by Scheduler with every JobTrigger it creates: the Quartz scheduler to act on and
 * the group name used for all keys.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler
{
	internal class SchedulerInfo
	{
		internal SchedulerInfo(Quartz.IScheduler quartzScheduler, string quartzGroupName)
		{
			this.QuartzScheduler = quartzScheduler;
			this.QuartzGroupName = quartzGroupName;
		}

		internal Quartz.IScheduler QuartzScheduler { get; }
		internal string QuartzGroupName { get; }
	}
}
