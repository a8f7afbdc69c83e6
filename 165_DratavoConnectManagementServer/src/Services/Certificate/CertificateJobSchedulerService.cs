/*
 * Plans certificate auto-renewal work on a Quartz scheduler. RunAsync must run first: it gets the
 * scheduler, gives it the injected job factory so job instances come from there, and starts it;
 * every scheduling method goes through ReadyScheduler, which throws until then.
 * ScheduleJobOnStartupAsync registers CertificateDailyScheduleJob twice, once on a daily cron
 * trigger and once a minute after startup. ScheduleAutoRenewJobsAsync clears earlier renew, notify
 * and deploy jobs, reads templates and device certificate ids from the database, and schedules one
 * renew job, one notify job and one deploy job per distinct deploy time. DisposeAsync shuts the
 * scheduler down if it was started.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Spi;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.SchedulerJobs;
using Dratavo.Connect.ManagementServer.SchedulerJobs.CertificateAutoRenewal;
using Dratavo.Connect.ManagementServer.Services.Database;
using Unity;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public class CertificateJobSchedulerService : ICertificateJobSchedulerService, IAsyncDisposable
    {
        /// <summary>
        /// Every job and trigger here uses this group, and ClearAutoRenewJobs finds jobs by a
        /// prefix match on it, so any other group whose name starts with this text would also be
        /// swept by that cleanup.
        /// </summary>
        private const string DeviceCertificateRenewGroupName = "Connect-DeviceCertificateRenew-Jobs";
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        private readonly ISchedulerFactory schedulerFactory;
        /// <summary>
        /// Null until RunAsync assigns it; no other member sets it.
        /// </summary>
        private IScheduler? scheduler;

        /// <summary>
        /// Unity uses this constructor, which builds its own StdSchedulerFactory instead of taking
        /// one from the container.
        /// </summary>
        [InjectionConstructor]
        public CertificateJobSchedulerService(
            IJobFactory jobFactory,
            IMsDbContextFactory msDbContextFactory,
            ICertificateTemplateDatabaseService certificateTemplateDatabaseService,
            IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
            ICertificateManagementService certificateManagementService)
        {
            JobFactory = jobFactory;
            schedulerFactory = new StdSchedulerFactory();
            MsDbContextFactory = msDbContextFactory;
            CertificateTemplateDatabaseService = certificateTemplateDatabaseService;
            DeviceCertificateDatabaseService = deviceCertificateDatabaseService;
            CertificateManagementService = certificateManagementService;
        }

        /// <summary>
        /// Same as the injection constructor but takes the scheduler factory from the caller.
        /// </summary>
        public CertificateJobSchedulerService(
            IJobFactory jobFactory,
            IMsDbContextFactory msDbContextFactory,
            ICertificateTemplateDatabaseService certificateTemplateDatabaseService,
            IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
            ISchedulerFactory schedulerFactory,
            ICertificateManagementService certificateManagementService)
        {
            this.schedulerFactory = schedulerFactory;
            JobFactory = jobFactory;
            MsDbContextFactory = msDbContextFactory;
            CertificateTemplateDatabaseService = certificateTemplateDatabaseService;
            DeviceCertificateDatabaseService = deviceCertificateDatabaseService;
            CertificateManagementService = certificateManagementService;
        }

        private IJobFactory JobFactory { get; }

        private IMsDbContextFactory MsDbContextFactory { get; }

        private ICertificateTemplateDatabaseService CertificateTemplateDatabaseService { get; }

        private IDeviceCertificateDatabaseService DeviceCertificateDatabaseService { get; }

        private ICertificateManagementService CertificateManagementService { get; }

        /// <summary>
        /// Any scheduling call made before RunAsync ends here with a plain Exception instead of a
        /// null dereference.
        /// </summary>
        private IScheduler ReadyScheduler => scheduler ?? throw new Exception("The service is not started");

        public async ValueTask RunAsync()
        {
            scheduler = await schedulerFactory.GetScheduler();
            // The job factory is set before Start, so no job can fire through the default factory.
            scheduler.JobFactory = JobFactory;
            await scheduler.Start();
        }

        public async ValueTask DisposeAsync()
        {
            // If RunAsync never ran there is no scheduler, and disposal does nothing.
            if (scheduler != null) await scheduler.Shutdown();
        }

        public async ValueTask ScheduleJobOnStartupAsync()
        {
            //Schedule daily cert auto-renew job
            var jobName = $"{nameof(CertificateDailyScheduleJob)}-Daily";
            // The job and trigger keys both begin with CertificateDailyScheduleJob, which is what
            // lets ClearAutoRenewJobs leave this daily job and the startup job below in place.
            var job = JobBuilder.Create<CertificateDailyScheduleJob>()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .Build();

            // Fires every day at the configured hour, minute 0; with fire-and-proceed, a missed
            // firing runs once and the cron schedule then carries on.
            var schedule = CronScheduleBuilder
                .DailyAtHourAndMinute(MSParameterInfo.CertificateAutoRenewalScheduleHourOfDay, 0)
                .WithMisfireHandlingInstructionFireAndProceed();
            var trigger = TriggerBuilder.Create()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .WithSchedule(schedule)
                .ForJob(job)
                .Build();

            await ReadyScheduler.ScheduleJob(job, trigger);
            Log.Debug(
                "Scheduled {JobName} at daily at {CertificateAutoRenewalScheduleHourOfDay}:00 and next fire is {GetNextFireTimeUtc}",
                jobName,
                MSParameterInfo.CertificateAutoRenewalScheduleHourOfDay,
                trigger.GetNextFireTimeUtc());

            // A one-off run a minute after startup, so renewal planning happens without waiting
            // for the next daily hour.
            jobName = $"{nameof(CertificateDailyScheduleJob)}-Startup";
            var startupJob = JobBuilder.Create<CertificateDailyScheduleJob>()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName).Build();
            var startupTrigger = TriggerBuilder.Create()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .StartAt(DateTimeOffset.UtcNow.AddMinutes(1))
                .ForJob(startupJob)
                .Build();

            await ReadyScheduler.ScheduleJob(startupJob, startupTrigger);
        }

        public async Task ScheduleAutoRenewJobsAsync(bool skipRenew = false, bool addDelayBeforeJobExecution = false)
        {
            // Captured once so the database queries, the start time and today's date all use the
            // same instant.
            var now = DateTimeOffset.UtcNow;
            // The renew and notify jobs start now, or a minute from now when a delay is asked for.
            var startAt = addDelayBeforeJobExecution ? now.AddMinutes(1) : now;
            // Midnight UTC of the current day; with now at 17:45 UTC this is 00:00 UTC of that
            // same date, onto which deploy times of day are placed below.
            var today = new DateTimeOffset(now.Year, now.Month, now.Day, 0, 0, 0, TimeSpan.Zero);

            //delete existing auto renew jobs
            await ClearAutoRenewJobs();

            // One context serves every template and certificate query and is disposed when the
            // method returns.
            await using var context = MsDbContextFactory.CreateNewApplicationDbContext();

            //Get all certs to renew TODAY (UTC time), and batch the job to hours of the day
            var templates =
                await CertificateTemplateDatabaseService.GetCertificateTemplatesForAutoRenewalAsync(context)
                    .ConfigureAwait(false);
            // Renew and notify ids from all templates go into a single job each, while deploy ids
            // are grouped by trigger instant so templates sharing a deploy time share one job.
            var certIdsToRenewToday = new List<int>();
            var certIdsToNotifyToday = new List<int>();
            var certIdsToDeployToday = new Dictionary<DateTimeOffset, List<int>>();
            foreach (var template in templates)
            {
                // A template with no deploy time is skipped entirely, so its certificates are
                // neither renewed, notified nor deployed.
                if (template.AutoRenewalDeployAfter == null)
                {
                    Log.Warning("Certificate template {TemplateId}: {TemplateName} has invalid auto renewal config",
                        template.Id, template.Name);
                    continue;
                }

                // This one list feeds both the renew job and, for Notify templates, the notify
                // job.
                var certsToRenew = await DeviceCertificateDatabaseService
                    .GetDeviceCertificateIdsForRenewAsync(context, template.Id, now)
                    .ConfigureAwait(false);
                //Trigger renew job to generate new cert immediately before deploy schedule
                if (!skipRenew) certIdsToRenewToday.AddRange(certsToRenew);

                //For auto renew action = Notify, trigger NOTIFY job only
                //Otherwise trigger DEPLOY job
                if (template.AutoRenewalAction == CertificateAutoRenewalAction.Notify)
                {
                    // Notify templates never reach the deploy query, so their certificates get no
                    // deploy job.
                    certIdsToNotifyToday.AddRange(certsToRenew);
                    Log.Information("Template {TemplateId} today has {Count} to RENEW, {I} to NOTIFY", template.Id,
                        certsToRenew.Count, certIdsToRenewToday.Count);
                }
                else
                {
                    var certsToDeploy = await DeviceCertificateDatabaseService
                        .GetDeviceCertificateIdsForDeployAsync(context, template.Id, now,
                            MSParameterInfo.CertificateAutoDeployDaysToRetry)
                        .ConfigureAwait(false);
                    Log.Information("Template {TemplateId} today has {Count} to RENEW, {I} to DEPLOY", template.Id,
                        certsToRenew.Count, certsToDeploy.Count);
                    // A template with nothing to deploy adds no dictionary entry and so causes no
                    // deploy job.
                    if (!certsToDeploy.Any()) continue;
                    //Trigger deploy job at scheduled cert delay time
                    var certAutoDeployUtc = template.AutoRenewalDeployAfter!.Value.UtcDateTime.TimeOfDay;
                    // Builds today's trigger from that time, to whole seconds: a deploy time of
                    // 14:30:00 UTC yields 14:30:00 UTC today, even if that moment has already
                    // passed.
                    var certDeployTrigger = new DateTimeOffset(today.Year, today.Month, today.Day, certAutoDeployUtc.Hours, certAutoDeployUtc.Minutes, certAutoDeployUtc.Seconds, TimeSpan.Zero);
                    // Keys are exact instants, so two templates at 14:30:00 UTC add to the same
                    // list.
                    if (!certIdsToDeployToday.TryGetValue(certDeployTrigger, out var certList))
                    {
                        certList = new List<int>();
                        certIdsToDeployToday.Add(certDeployTrigger, certList);
                    }

                    certList.AddRange(certsToDeploy);
                }
            }

            //Schedule renew job now
            if (certIdsToRenewToday.Any())
            {
                // Runs at startAt, so renewal is scheduled at or before any deploy time set later
                // today.
                await ScheduleCertRenewJob(certIdsToRenewToday, startAt);
            }

            if (certIdsToNotifyToday.Any())
            {
                await ScheduleCertExpiryNotifyJob(certIdsToNotifyToday, startAt);
            }


            //trigger deploy job at selected time (or now)
            foreach (var (triggerAtUtc, certIds) in certIdsToDeployToday)
            {
                // The misfire setting in ScheduleCertDeployJob means a slot already in the past
                // fires right away instead of waiting.
                await ScheduleCertDeployJob(certIds, triggerAtUtc);
            }
        }

        /// <summary>
        /// Uses its own context, so it does not depend on the auto-renew scheduling having run.
        /// </summary>
        public async Task DeleteCertificatesScheduledForDeletion()
        {
            await using var context = MsDbContextFactory.CreateNewApplicationDbContext();

            //deleting the certificate where they are scheduled to be delete on PendingRemovalDate
            await CertificateManagementService.DeleteCertificatesScheduledForRemovalAsync(context);
        }

        /// <summary>
        /// The job key is suffixed with the current time's default string form.
        /// </summary>
        private async ValueTask ScheduleCertRenewJob(IEnumerable<int> certIdsToRenew, DateTimeOffset startAt)
        {
            //Schedule renew job now
            var jobName = $"{nameof(CertificateRenewJob)}-{DateTimeOffset.UtcNow}";
            // The id collection itself is put in the job data under "CertificateIds", the same key
            // the notify and deploy jobs use.
            var job = JobBuilder.Create<CertificateRenewJob>()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .UsingJobData("CertificateIds", certIdsToRenew)
                .Build();

            // With no schedule given, the trigger fires once at startAt.
            var trigger = TriggerBuilder.Create()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .StartAt(startAt)
                .ForJob(job)
                .Build();

            await ReadyScheduler.ScheduleJob(job, trigger);
            Log.Debug("Scheduled {JobName} for {Count} certs at {StartAt}", jobName, certIdsToRenew.Count(), startAt);
        }

        private async ValueTask ScheduleCertExpiryNotifyJob(IEnumerable<int> certsToNotify, DateTimeOffset startAt)
        {
            var jobName = $"{nameof(CertificateExpiryNotifyJob)}-{DateTimeOffset.UtcNow}";
            var job = JobBuilder.Create<CertificateExpiryNotifyJob>()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .UsingJobData("CertificateIds", certsToNotify)
                .Build();

            // Fire-now misfire handling makes a start time that has already passed fire
            // immediately when the scheduler sees it.
            var trigger = TriggerBuilder.Create()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .StartAt(startAt)
                .WithSimpleSchedule(b => b.WithMisfireHandlingInstructionFireNow())
                .ForJob(job)
                .Build();

            await ReadyScheduler.ScheduleJob(job, trigger);
            Log.Debug("Scheduled {JobName} at {GetNextFireTimeUtc}", jobName, trigger.GetNextFireTimeUtc());
        }

        private async ValueTask ScheduleCertDeployJob(IEnumerable<int> certsToDeploy, DateTimeOffset triggerAtUtc)
        {
            // Named by trigger time, so there is one deploy job per time slot; the cleanup at the
            // start of ScheduleAutoRenewJobsAsync has already removed any same-named job from an
            // earlier run.
            var jobName = $"{nameof(CertificateAutoDeployJob)}-{triggerAtUtc}";
            var job = JobBuilder.Create<CertificateAutoDeployJob>()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .UsingJobData("CertificateIds", certsToDeploy)
                .Build();

            // As with notify, a slot whose time has passed fires at once.
            var trigger = TriggerBuilder.Create()
                .WithIdentity(jobName, DeviceCertificateRenewGroupName)
                .StartAt(triggerAtUtc)
                .WithSimpleSchedule(b => b.WithMisfireHandlingInstructionFireNow())
                .ForJob(job)
                .Build();

            await ReadyScheduler.ScheduleJob(job, trigger);
            Log.Debug("Scheduled {JobName} at {GetNextFireTimeUtc}", jobName, trigger.GetNextFireTimeUtc());
        }

        private async ValueTask ClearAutoRenewJobs()
        {
            //Delete all existing auto renew jobs
            var existingJobs = (await ReadyScheduler.GetJobKeys(
                    GroupMatcher<JobKey>.GroupStartsWith(DeviceCertificateRenewGroupName)))
                .Where(x => !x.Name.StartsWith(nameof(CertificateDailyScheduleJob))).ToList();
            // Deleting the jobs also removes their triggers, so no stale firing of a cleared job
            // remains.
            await ReadyScheduler.DeleteJobs(existingJobs);
        }
    }
}
