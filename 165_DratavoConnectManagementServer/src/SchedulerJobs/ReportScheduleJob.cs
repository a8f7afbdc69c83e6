/*
 * Runs a saved report on a schedule and delivers it as file attachments. Execute takes the report
 * id from the job data map and passes it to SendReportAsync. That method loads the schedule and
 * the saved report, moves a relative time window so it ends at the current time, queries the
 * historical data, and loads it into the report generator. It then builds CSV and/or PDF streams
 * as the schedule asks and sends them to Slack and email at the same time. The streams are
 * disposed once both sends have finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Quartz;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.DocGeneration;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    public class ReportScheduleJob : IJob
    {
        /// <summary>
        /// Job data map key that holds the id of the report to run.
        /// </summary>
        public const string ReportIdKey = "ReportIdKey";

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ReportScheduleJob(IMsDbContextFactory msDbContextFactory, IEmailService emailService,
            IReportScheduleDatabaseService reportScheduleDatabaseService, IDataReportingService dataReportingService,
            IDeviceStateProcessingService deviceStateProcessingService, IReportGenerator reportGenerator,
            ISettingsDatabaseService settingsDatabaseService, ISlackService slackService)
        {
            MsDbContextFactory = msDbContextFactory;
            EmailService = emailService;
            ReportScheduleDatabaseService = reportScheduleDatabaseService;
            DataReportingService = dataReportingService;
            DeviceStateProcessingService = deviceStateProcessingService;
            ReportGenerator = reportGenerator;
            SettingsDatabaseService = settingsDatabaseService;
            SlackService = slackService;
        }

        private IMsDbContextFactory MsDbContextFactory { get; }
        private IEmailService EmailService { get; }
        private IReportScheduleDatabaseService ReportScheduleDatabaseService { get; }
        public IDataReportingService DataReportingService { get; set; }
        public IDeviceStateProcessingService DeviceStateProcessingService { get; set; }
        private IReportGenerator ReportGenerator { get; }
        private ISettingsDatabaseService SettingsDatabaseService { get; }
        private ISlackService SlackService { get; }

        /// <summary>
        /// Runs each time the trigger fires. It creates a new application context for the run and
        /// passes it, with the report id, to SendReportAsync.
        /// </summary>
        public async Task Execute(IJobExecutionContext jobExecutionContext)
        {
            Log.Debug("Executing report schedule job {KeyName}", jobExecutionContext.JobDetail.Key.Name);
            var context = MsDbContextFactory.CreateNewApplicationDbContext();
            var reportId = jobExecutionContext.JobDetail.JobDataMap.GetIntValue(ReportIdKey);
            await SendReportAsync(context, reportId);
        }

        /// <summary>
        /// The two lookups run before the try block, so a missing schedule or report raises
        /// EntityNotFoundException out of Execute. Failures inside the try block are only logged.
        /// </summary>
        private async Task SendReportAsync(ApplicationDbContext context, int reportId)
        {
            var reportSchedule = GetReportSchedule(context, reportId);
            var report = await GetSavedReportByReportIdAsync(context, reportId);

            // Must run before the query is built, because the query reads the report's start and
            // end times.
            UpdateSavedReportTimeStamps(report);
            // With neither export format selected, nothing is generated or sent.
            if (!reportSchedule.ExportCsv && !reportSchedule.ExportPdf)
            {
                Log.Warning("Error sending report (Report Name = {ReportName}, ID = {ReportReportId}). No attachment type selected.", 
                    report.Name, report.ReportId);
                return;
            }

            // The report name is turned into a file name, and each attachment adds its own
            // extension.
            var reportFileName = Common.HostAccess.FileSystem.MakeValidFileName(report.Name);
            // Maps each attachment file name to its stream. Slack and email receive the same
            // dictionary.
            var attachmentStreams = new Dictionary<string, Stream>();

            try
            {
                // Built with sorting off, to match the comment below about keeping retrieval
                // order.
                var historicalDataQuery = DataReportingService.GetQueryForSavedReport(context, report, false, sorted: false);

                //no sorting! Request data do the device state events are sent in order of retrieval
                var historicalData = (await DataReportingService.GetHistoricalDataAsync(context, historicalDataQuery, false, 0,
                    MSParameterInfo.ReportRowLimit)).Item1;
                        
                // The stored measurement system setting is handed to the generator along with the
                // data.
                var measurementSystemConf =
                    SettingsDatabaseService.FindSettingByName<MeasurementSystemConfig>(context, nameof(MeasurementSystemConfig));

                // Loads the data, the included property ids and the query's UTC offset into the
                // generator. This call has to come before either stream getter.
                ReportGenerator.SetData(measurementSystemConf, null, historicalData,
                    historicalDataQuery.IncludedNoIndexPropertyIds, historicalDataQuery.UtcOffset);

                // Each selected format adds one entry, so a run can have one or two attachments.
                if (reportSchedule.ExportCsv)
                {
                    var stream = ReportGenerator.GetCSVStream();
                    attachmentStreams.Add($"{reportFileName}.csv", stream);
                }

                if (reportSchedule.ExportPdf)
                {
                    var stream = ReportGenerator.GetPDFReport();
                    attachmentStreams.Add($"{reportFileName}.pdf", stream);
                }

                var tasks = new List<Task>();

                // Slack is used only when a message template is linked and its channel is
                // non-empty.
                if (reportSchedule.SlackMessageTemplateId != null)
                {
                    if (!string.IsNullOrEmpty(reportSchedule.SlackMessageTemplate?.Channel))
                    {
                        Log.Debug("Sending report {ReportName} by Slack to {Channel} with {AttachmentStreamsCount} file(s) attached.", 
                            report.Name, reportSchedule.SlackMessageTemplate.Channel, attachmentStreams.Count);
                        tasks.Add(SlackService.PostMessageSynchronouslyAsync(reportSchedule.SlackMessageTemplate.Channel,
                            reportSchedule.SlackMessageTemplate.Message, attachmentStreams));
                    }
                }

                // Email is used only when the recipient array is non-null and non-empty; a null
                // array makes the comparison false.
                if (reportSchedule.EmailRecipients?.Length > 0)
                {
                    Log.Debug("Sending report {ReportName} by email to {EmailRecipientsLength} recipient(s) with {AttachmentStreamsCount} file(s) attached.",
                        report.Name, reportSchedule.EmailRecipients.Length, attachmentStreams.Count);
                    tasks.Add(EmailService.SendEmailSynchronouslyAsync(reportSchedule.EmailRecipients,
                        reportSchedule.EmailSubject, reportSchedule.EmailBody, attachmentStreams));
                }

                // Both sends run at the same time. If neither channel applies, the task list is
                // empty and this returns at once.
                await Task.WhenAll(tasks);

                // Disposed only after every send has finished reading the streams.
                StreamExtensions.DisposeStreams(attachmentStreams);
            }
            catch (ArgumentException ex)
            {
                Log.Error(ex, "Error using specified file path.");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error sending report.");
            }
        }

        /// <summary>
        /// Rewrites the saved window so it ends now. For example, LastWeek run at 10:00 UTC gives a
        /// start of 10:00 UTC seven days earlier. Any other RelativeTimePeriod value keeps the
        /// stored times.
        /// </summary>
        private void UpdateSavedReportTimeStamps(SavedReportQueryView report)
        {
            // update start and end time
            switch (report.RelativeTimePeriod)
            {
                case ReportRelativeTimePeriod.LastYear:
                {
                    report.EndTimePeriod = DateTimeOffset.UtcNow;
                    report.StartTimePeriod = DateTimeOffset.UtcNow.AddYears(-1);

                    break;
                }
                case ReportRelativeTimePeriod.LastMonth:
                {
                    report.EndTimePeriod = DateTimeOffset.UtcNow;
                    report.StartTimePeriod = DateTimeOffset.UtcNow.AddMonths(-1);

                    break;
                }
                case ReportRelativeTimePeriod.LastWeek:
                {
                    report.EndTimePeriod = DateTimeOffset.UtcNow;
                    report.StartTimePeriod = DateTimeOffset.UtcNow.AddDays(-7);

                    break;
                }
                case ReportRelativeTimePeriod.LastDay:
                {
                    report.EndTimePeriod = DateTimeOffset.UtcNow;
                    report.StartTimePeriod = DateTimeOffset.UtcNow.AddDays(-1);

                    break;
                }
                case ReportRelativeTimePeriod.LastHour:
                {
                    report.EndTimePeriod = DateTimeOffset.UtcNow;
                    report.StartTimePeriod = DateTimeOffset.UtcNow.AddHours(-1);

                    break;
                }
            }
        }

        /// <summary>
        /// Turns a null lookup into an EntityNotFoundException with the NotFoundReport error code.
        /// </summary>
        private async Task<SavedReportQueryView> GetSavedReportByReportIdAsync(ApplicationDbContext context, int reportId)
        {
            var report = await DataReportingService.GetSavedReportByReportIdAsync(context, reportId);
            if (report == null)
            {
                throw new EntityNotFoundException(WebEntities.ErrorCode.NotFoundReport,
                    $"Could not find saved report with report id '{reportId}'.");
            }

            return report;
        }

        /// <summary>
        /// Turns a null lookup into an EntityNotFoundException with the NotFoundReportSchedule
        /// error code.
        /// </summary>
        private DataStructures.ScheduleEntities.ReportSchedule GetReportSchedule(ApplicationDbContext context, int reportId)
        {
            var reportSchedule = ReportScheduleDatabaseService.GetReportScheduleByReportId(context, reportId);
            if (reportSchedule == null)
            {
                throw new EntityNotFoundException(WebEntities.ErrorCode.NotFoundReportSchedule, $"Could not find report schedule with report id '{reportId}'.");
            }
            
            return reportSchedule;
        }
    }
}
