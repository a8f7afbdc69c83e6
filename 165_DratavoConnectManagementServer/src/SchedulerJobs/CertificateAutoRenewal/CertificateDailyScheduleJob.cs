/*
 * Daily job that asks the certificate job scheduler service to schedule the auto-renewal jobs and
 * then to delete the certificates scheduled for deletion.
 */
using System.Threading.Tasks;
using Quartz;
using Serilog;
using Dratavo.Connect.ManagementServer.Services;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs.CertificateAutoRenewal
{
    /// <summary>
    /// Quartz will not start a second run of this job while one is still running.
    /// </summary>
    [DisallowConcurrentExecution]
    public class CertificateDailyScheduleJob : IJob
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public CertificateDailyScheduleJob(ICertificateJobSchedulerService certificateJobSchedulerService)
        {
            CertificateJobSchedulerService = certificateJobSchedulerService;
        }

        private ICertificateJobSchedulerService CertificateJobSchedulerService { get; }

        public async Task Execute(IJobExecutionContext context)
        {
            Log.Information("Executing CertificateDailyScheduleJob");
            // Deletion runs only after scheduling succeeds. An exception from either step is
            // logged and swallowed, so Quartz treats the run as completed.
            try
            {
                await CertificateJobSchedulerService.ScheduleAutoRenewJobsAsync();
                await CertificateJobSchedulerService.DeleteCertificatesScheduledForDeletion();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Fail to schedule certificate auto renewal jobs");
            }
        }
    }
}
