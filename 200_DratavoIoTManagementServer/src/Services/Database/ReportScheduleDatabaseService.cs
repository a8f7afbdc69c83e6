/*
 * Stores and reads report schedules through an ApplicationDbContext passed in by the caller. Most
 * methods find a schedule by its report id, and only GetReportSchedule uses the schedule's own id.
 * Adding returns any schedule the report already has instead of creating a second one. Update and
 * delete throw EntityNotFoundException when the report has no schedule, and they also keep the
 * optional Slack message template in step, which a rule may share through its RuleId. Each write
 * method calls SaveChanges itself, so callers do not have to save.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <inheritdoc/>
    public class ReportScheduleDatabaseService : IReportScheduleDatabaseService
    {
        /// <inheritdoc/>
        public ReportSchedule AddReportSchedule(
            ApplicationDbContext context,
            int reportId,
            DateTimeOffset startDate,
            ReportScheduleOccurence reportScheduleOccurence,
            int occurenceFrequency,
            RelativeDay relativeDay,
            string[] recipients,
            string subject,
            string body,
            int dayOfWeek,
            int dayOfMonth,
            bool exportCsv,
            bool exportPdf,
            string timezoneId,
            string slackChannel,
            string slackMessage)
        {
            // When the report already has a schedule, it is returned unchanged and every other
            // argument is ignored, so a second call with different settings keeps the first ones.
            var reportSchedule = context.ReportSchedule.FirstOrDefault(x => x.ReportId == reportId);
            if (reportSchedule is not null)
            {
                return reportSchedule;
            }

            var addedEntity = new ReportSchedule
            {
                StartDate = startDate,
                ReportId = reportId,
                ReportScheduleOccurence = reportScheduleOccurence,
                OccurenceFrequency = occurenceFrequency,
                RelativeDay = relativeDay,
                EmailRecipients = recipients,
                EmailSubject = subject,
                EmailBody = body,
                DayOfWeek = dayOfWeek,
                DayOfMonth = dayOfMonth,
                ExportCsv = exportCsv,
                ExportPdf = exportPdf,
                TimeZoneId = timezoneId
            };

            // A Slack template is attached only when the channel is neither null nor empty, so a
            // message given without a channel is dropped.
            if (!string.IsNullOrEmpty(slackChannel))
            {
                addedEntity.SlackMessageTemplate = new SlackMessageTemplate
                {
                    Channel = slackChannel,
                    Message = slackMessage
                };
            }

            // The entity returned by Add is the tracked instance, and SaveChanges writes it
            // together with any attached Slack template.
            reportSchedule = context.ReportSchedule.Add(addedEntity).Entity;
            context.SaveChanges();

            return reportSchedule;
        }

        /// <inheritdoc/>
        public ReportSchedule UpdateReportSchedule(
            ApplicationDbContext context,
            int reportId,
            ReportScheduleView updatedReportsSchedule)
        {
            // The lookup uses the report id, not the schedule id that GetReportSchedule expects.
            var reportSchedule = context.ReportSchedule.FirstOrDefault(c => c.ReportId == reportId);
            if (reportSchedule == null)
            {
                throw new EntityNotFoundException(
                    ErrorCode.WebEntityNotExistError,
                    $"Could not find scheduled report with report id {reportId}");
            }

            // Every scalar field is overwritten from the view, so a default or missing value in
            // the view replaces the stored value instead of leaving it as it was.
            reportSchedule.StartDate = updatedReportsSchedule.StartDate;
            reportSchedule.ReportScheduleOccurence = updatedReportsSchedule.ReportScheduleOccurence;
            reportSchedule.OccurenceFrequency = updatedReportsSchedule.OccurenceFrequency;
            reportSchedule.RelativeDay = updatedReportsSchedule.RelativeDay;
            reportSchedule.EmailRecipients = updatedReportsSchedule.EmailRecipients;
            reportSchedule.EmailSubject = updatedReportsSchedule.EmailSubject;
            reportSchedule.EmailBody = updatedReportsSchedule.EmailBody;
            reportSchedule.DayOfWeek = updatedReportsSchedule.DayOfWeek;
            reportSchedule.DayOfMonth = updatedReportsSchedule.DayOfMonth;
            reportSchedule.ExportCsv = updatedReportsSchedule.ExportCsv;
            reportSchedule.ExportPdf = updatedReportsSchedule.ExportPdf;
            reportSchedule.TimeZoneId = updatedReportsSchedule.TimeZoneId;
            // Unlike AddReportSchedule, any non-null channel counts here, including an empty one.
            // The existing template is edited in place, or a new one is created when there is
            // none.
            if (updatedReportsSchedule.SlackChannel is not null)
            {
                if (reportSchedule.SlackMessageTemplate is not null)
                {
                    reportSchedule.SlackMessageTemplate.Channel = updatedReportsSchedule.SlackChannel;
                    reportSchedule.SlackMessageTemplate.Message = updatedReportsSchedule.SlackMessage;
                }
                else
                {
                    reportSchedule.SlackMessageTemplate = new SlackMessageTemplate
                    {
                        Channel = updatedReportsSchedule.SlackChannel,
                        Message = updatedReportsSchedule.SlackMessage
                    };
                }
            }
            else if (reportSchedule.SlackMessageTemplate is not null)
            {
                // A template with a RuleId is also used by a rule, so only this schedule's link to
                // it is cleared and the row stays. A template without one belongs to this schedule
                // alone and is deleted.
                if (reportSchedule.SlackMessageTemplate.RuleId is not null)
                {
                    reportSchedule.SlackMessageTemplate = null;
                }
                else
                {
                    context.SlackMessageTemplates.Remove(reportSchedule.SlackMessageTemplate);
                }
            }
            // A single SaveChanges commits the field updates together with the template's
            // creation, edit, detach or removal.
            context.SaveChanges();

            return reportSchedule;
        }

        /// <inheritdoc/>
        public void DeleteReportSchedule(
            ApplicationDbContext context,
            int reportId)
        {
            var reportSchedule = context.ReportSchedule.FirstOrDefault(x => x.ReportId == reportId);
            if (reportSchedule == null)
            {
                throw new EntityNotFoundException(
                    ErrorCode.WebEntityNotExistError,
                    $"Could not find scheduled report with report id {reportId}");
            }
            // The check uses the foreign key, then deletes the template only when no rule refers
            // to it, before the schedule itself is removed.
            if (reportSchedule.SlackMessageTemplateId is not null)
            {
                if (reportSchedule.SlackMessageTemplate.RuleId is null)
                {
                    context.SlackMessageTemplates.Remove(reportSchedule.SlackMessageTemplate);
                }
            }
            context.ReportSchedule.Remove(reportSchedule);
            context.SaveChanges();
        }

        /// <inheritdoc/>
        public ReportSchedule GetReportSchedule(ApplicationDbContext context, int reportScheduleId)
        {
            // The lookup uses the schedule's primary key, and a miss raises a different error code
            // from the report-id methods.
            var reportSchedule = context.ReportSchedule.FirstOrDefault(x => x.Id == reportScheduleId);
            if (reportSchedule == null)
            {
                throw new EntityNotFoundException(
                    ErrorCode.ScheduledReportNotFoundError,
                    $"Could not find report schedule {reportScheduleId}.");
            }
            return reportSchedule;
        }

        /// <inheritdoc/>
        public ReportSchedule GetReportScheduleByReportId(ApplicationDbContext context, int reportId)
        {
            // Returns null instead of throwing when the report has no schedule, so callers must
            // check the result.
            return context.ReportSchedule.FirstOrDefault(x => x.ReportId == reportId);
        }

        /// <inheritdoc/>
        public List<ReportSchedule> GetAllReportSchedules(ApplicationDbContext context)
        {
            // The spread reads every schedule row into a new list, with no filtering or paging.
            return [.. context.ReportSchedule];
        }
    }
}
