/*
 * Lets Quartz obtain job instances from the dependency injection container, so jobs receive their
 * constructor dependencies.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;
using Serilog;

namespace Dratavo.IoT.Common.JobSchedule
{
    public class JobFactory : IJobFactory
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);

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
                // The job type must be registered in the container, or GetRequiredService throws.
                // That failure is logged and reaches Quartz as a SchedulerException naming the
                // type.
                return (IJob)ServiceProvider.GetRequiredService(jobType);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Problem instantiating job '{JobDetailJobType}'", jobDetail.JobType);
                throw new SchedulerException($"Problem instantiating job '{jobDetail.JobType}'");
            }
        }

        public void ReturnJob(IJob? job)
        {
            // no-op - job should automatically destroy
        }
    }
}
