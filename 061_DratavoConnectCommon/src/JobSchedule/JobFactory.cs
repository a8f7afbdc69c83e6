/*
 * Builds Quartz jobs by resolving each fired job's type from the dependency injection container,
 * so every scheduled job type must be registered there; a failure is logged and surfaced to Quartz
 * as a SchedulerException.
 */
using System;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;
using Serilog;

namespace Dratavo.Connect.Common.JobSchedule
{
    public class JobFactory : IJobFactory
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public JobFactory(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        private IServiceProvider ServiceProvider { get; }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            var jobDetail = bundle.JobDetail;
            var jobType = jobDetail.JobType;

            try
            {
                // GetRequiredService throws when the type is not registered, which lands in the
                // catch below.
                return (IJob)ServiceProvider.GetRequiredService(jobType);
            }
            catch (Exception e)
            {
                Log.Error(e, "Problem instantiating job '{JobDetailJobType}'", jobDetail.JobType);
                throw new SchedulerException($"Problem instantiating job '{jobDetail.JobType}'");
            }
        }

        /// <summary>
        /// Quartz hands finished jobs back here; they are not disposed or tracked.
        /// </summary>
        public void ReturnJob(IJob job)
        {
        }
    }
}
