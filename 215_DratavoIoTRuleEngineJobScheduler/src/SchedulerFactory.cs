namespace Dratavo.IoT.RuleEngine.JobScheduler
{
	using System;
	using Quartz;
	using Quartz.Impl;

	/// <summary>
    /// Static class for creating an instance of <see cref="IScheduler"/>
    /// </summary>
	public static class SchedulerFactory
	{
		private static readonly StdSchedulerFactory QuartzSchedulerFactory = new StdSchedulerFactory();
		private const string GroupNamePrefix = "dratavo_rules_group_";

		/// <summary>
		/// Creates and starts a scheduler.
		/// </summary>
		/// <returns>An instance of <see cref="IScheduler"/></returns>
		public static IScheduler CreateScheduler()
		{
			// A fresh group per call keeps job keys from different schedulers apart, even though
			// the static factory hands back one shared Quartz scheduler.
			var randomGroupGuid = Guid.NewGuid();
			var quartzGroupName = $"{GroupNamePrefix}{randomGroupGuid}";
			var quartzScheduler = QuartzSchedulerFactory.GetScheduler();
			// The scheduler is started before it is returned, so jobs fire as soon as they are
			// scheduled.
			quartzScheduler.Start();
			var schedulerInfo = new SchedulerInfo(quartzScheduler, quartzGroupName);
			return new Scheduler(schedulerInfo);
		}
	}
}
