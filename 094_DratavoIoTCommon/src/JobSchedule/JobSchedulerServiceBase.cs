/*
 * Base for services that own one Quartz scheduler. RunAsync creates and starts the scheduler with
 * the injected job factory. Subclasses then add cron-triggered jobs through
 * ScheduleJobInternalAsync under their own group name. Dispose shuts the scheduler down and drops
 * the reference.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Spi;
using Serilog;

namespace Dratavo.IoT.Common.JobSchedule
{
    public abstract class JobSchedulerServiceBase : IJobSchedulerService, IDisposable
    {
        protected abstract string JobsGroupName { get; }

        protected IScheduler? Scheduler;
        protected IJobFactory JobFactory { get; }

        protected JobSchedulerServiceBase(IJobFactory jobFactory)
        {
            JobFactory = jobFactory;
        }

        public async Task RunAsync()
        {
            var scheduler = await new StdSchedulerFactory().GetScheduler();
            Scheduler = scheduler;
            // The factory is assigned before Start so that every fired trigger resolves its job
            // through it.
            Scheduler.JobFactory = JobFactory;
            await Scheduler.Start();
        }

        public void Dispose()
        {
            Scheduler?.Shutdown();
            Scheduler = null;
        }

        /// <summary>
        /// Only callable after RunAsync has completed. Before that, or after Dispose, Scheduler is
        /// null and the call fails with a NullReferenceException.
        /// </summary>
        protected async Task ScheduleJobInternalAsync(string jobName, Type jobType, string cronSchedule, CancellationToken cancellationToken = default)
        {
            var jobDetails = new JobDetailImpl(jobName, JobsGroupName, jobType);
            var cronScheduleBuilder = CronScheduleBuilder.CronSchedule(cronSchedule);

            // The trigger takes the job's name and group and is bound to that job.
            var trigger = TriggerBuilder.Create()
                .WithIdentity(jobName, JobsGroupName)
                .WithSchedule(cronScheduleBuilder)
                .ForJob(jobName, JobsGroupName)
                .Build();

            await Scheduler!.ScheduleJob(jobDetails, trigger, cancellationToken);
        }
    }
}
