/*
 * Base for services that run cron-driven Quartz jobs: RunAsync creates and starts a scheduler
 * whose jobs come from the supplied factory, subclasses schedule jobs under their own group name,
 * and Dispose shuts the scheduler down. RunAsync must have finished before any scheduling, since
 * ScheduleJobInternalAsync uses Scheduler directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace Dratavo.Connect.Common.JobSchedule
{
    public abstract class JobSchedulerServiceBase : IJobSchedulerService, IDisposable
    {
        protected IScheduler Scheduler;
        protected abstract string JobsGroupName { get; }

        protected IJobFactory JobFactory { get; }

        protected JobSchedulerServiceBase(IJobFactory jobFactory)
        {
            JobFactory = jobFactory;
        }

        public async Task RunAsync()
        {
            var scheduler = await new StdSchedulerFactory().GetScheduler();
            Scheduler = scheduler;
            Scheduler.JobFactory = JobFactory;
            await Scheduler.Start();
        }

        public void Dispose()
        {
            Scheduler?.Shutdown();
            Scheduler = null;
        }

        protected async Task ScheduleJobInternalAsync(string jobName, Type jobType, string cronSchedule, CancellationToken cancellationToken = default)
        {
            // Job and trigger share jobName inside JobsGroupName, so each name identifies one job
            // per group.
            var job = new JobDetailImpl(jobName, JobsGroupName, jobType);
            // Takes a Quartz cron string with a seconds field, e.g. "0 0/5 * * * ?" fires every
            // five minutes; a malformed string throws here.
            var cron = CronScheduleBuilder.CronSchedule(cronSchedule);
            var trigger = TriggerBuilder.Create()
                .WithIdentity(jobName, JobsGroupName)
                .WithSchedule(cron)
                .ForJob(jobName, JobsGroupName)
                .Build();

            await Scheduler.ScheduleJob(job, trigger, cancellationToken);
        }
    }
}
