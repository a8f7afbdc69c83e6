/*
 * Creates, updates, deletes and reads report schedules, at most one per report, since the add
 * guard and the lookups key on ReportId. It also manages the optional Slack message template
 * attached to a schedule. Each writing method commits with SaveChanges on the context the caller
 * passes in. A Slack template can also belong to a rule, marked by a non-null RuleId, so update
 * and delete only delete the template row when no rule holds it and otherwise just drop the
 * schedule's link. Update, delete and GetReportSchedule throw EntityNotFoundException on a miss,
 * while GetReportScheduleByReportId returns null.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// This class is responsible for performing database related operations for Report Schedules.
    /// </summary>
    public class ReportScheduleDatabaseService : IReportScheduleDatabaseService
    {
        public ReportSchedule AddReportSchedule(ApplicationDbContext context, int reportId, DateTimeOffset startDate, ReportScheduleOccurence reportScheduleOccurence,
                                                int occurenceFrequency, RelativeDay relativeDay, string[] recipients, string subject, string body, int dayOfWeek,
                                                int dayOfMonth, bool exportCsv, bool exportPdf, string timezoneId, string slackChannel, string slackMessage)
        {
            // If the report already has a schedule, that schedule is returned as it is and none of
            // the other arguments are applied. Changing a schedule therefore needs
            // UpdateReportSchedule.
            var existingReportSchedule = context.ReportSchedule.FirstOrDefault(x => x.ReportId == reportId);
            if (existingReportSchedule != null)
            {
                return existingReportSchedule;
            }

            var reportSchedule = new ReportSchedule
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

            // A template is attached only for a non-empty channel; the message is copied as given
            // and may be null or empty.
            if (!string.IsNullOrEmpty(slackChannel))
            {
                reportSchedule.SlackMessageTemplate = new SlackMessageTemplate
                {
                    Channel = slackChannel,
                    Message = slackMessage
                };
            }

            // Add returns the tracked entry for the same instance, so the caller gets the new
            // schedule once SaveChanges has written it.
            existingReportSchedule = context.ReportSchedule.Add(reportSchedule).Entity;

            context.SaveChanges();

            return existingReportSchedule;
        }

        public ReportSchedule UpdateReportSchedule(ApplicationDbContext context, int reportId, ReportScheduleView updatedReportsSchedule)
        {
            var existingReportSchedule = context.ReportSchedule.FirstOrDefault(c => c.ReportId == reportId);

            if (existingReportSchedule == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundReportSchedule, $"Could not find scheduled report with report id {reportId}");
            }

            // Every field is overwritten from the view, including with null or default values;
            // there is no partial update.
            existingReportSchedule.StartDate = updatedReportsSchedule.StartDate;
            existingReportSchedule.ReportScheduleOccurence = updatedReportsSchedule.ReportScheduleOccurence;
            existingReportSchedule.OccurenceFrequency = updatedReportsSchedule.OccurenceFrequency;
            existingReportSchedule.RelativeDay = updatedReportsSchedule.RelativeDay;
            existingReportSchedule.EmailRecipients = updatedReportsSchedule.EmailRecipients;
            existingReportSchedule.EmailSubject = updatedReportsSchedule.EmailSubject;
            existingReportSchedule.EmailBody = updatedReportsSchedule.EmailBody;
            existingReportSchedule.DayOfWeek = updatedReportsSchedule.DayOfWeek;
            existingReportSchedule.DayOfMonth = updatedReportsSchedule.DayOfMonth;
            existingReportSchedule.ExportCsv = updatedReportsSchedule.ExportCsv;
            existingReportSchedule.ExportPdf = updatedReportsSchedule.ExportPdf;
            existingReportSchedule.TimeZoneId = updatedReportsSchedule.TimeZoneId;

            // Only null counts as "no channel" here. An empty string updates or creates a template
            // with an empty channel, unlike AddReportSchedule, which skips empty channels.
            if (updatedReportsSchedule.SlackChannel != null)
            {
                if (existingReportSchedule.SlackMessageTemplate != null)
                {
                    existingReportSchedule.SlackMessageTemplate.Channel = updatedReportsSchedule.SlackChannel;
                    existingReportSchedule.SlackMessageTemplate.Message = updatedReportsSchedule.SlackMessage;
                }
                else
                {
                    existingReportSchedule.SlackMessageTemplate = new SlackMessageTemplate
                    {
                        Channel = updatedReportsSchedule.SlackChannel,
                        Message = updatedReportsSchedule.SlackMessage
                    };
                }
            }
            else if (existingReportSchedule.SlackMessageTemplate != null)
            {
                if (existingReportSchedule.SlackMessageTemplate.RuleId != null)
                {
                    // Do not remove Slack Message Template from database if we are removing Report Schedule Slack Channel but template is associated with Rule
                    existingReportSchedule.SlackMessageTemplate = null;
                }
                else
                {
                    // The template belongs only to this schedule, so its row is deleted along with
                    // the link.
                    context.SlackMessageTemplates.Remove(existingReportSchedule.SlackMessageTemplate);
                }
            }

            context.SaveChanges();

            return existingReportSchedule;
        }

        public void DeleteReportSchedule(ApplicationDbContext context, int reportId)
        {
            var existingReportSchedule = context.ReportSchedule.FirstOrDefault(x => x.ReportId == reportId);
            if (existingReportSchedule == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundReportSchedule, $"Could not find scheduled report with report id {reportId}");
            }

            // The same rule as in UpdateReportSchedule applies: a template held by a rule stays in
            // the database.
            if (existingReportSchedule.SlackMessageTemplateId != null)
            {
                if (existingReportSchedule.SlackMessageTemplate.RuleId == null)
                {
                    context.SlackMessageTemplates.Remove(existingReportSchedule.SlackMessageTemplate);
                }
            }

            // The schedule removal and any template removal are queued first and then committed
            // together by the single SaveChanges below.
            context.ReportSchedule.Remove(existingReportSchedule);

            context.SaveChanges();
        }

        /// <summary>
        /// This looks up by schedule id, not report id, and throws when the schedule is missing.
        /// </summary>
        public ReportSchedule GetReportSchedule(ApplicationDbContext context, int reportScheduleId)
        {
            var reportSchedule = context.ReportSchedule.FirstOrDefault(x => x.Id == reportScheduleId);
            if (reportSchedule == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundReportSchedule, $"Could not find report schedule {reportScheduleId}.");
            }
            return reportSchedule;
        }

        /// <summary>
        /// Unlike the other lookups, a report without a schedule gives null rather than an
        /// exception.
        /// </summary>
        public ReportSchedule GetReportScheduleByReportId(ApplicationDbContext context, int reportId)
        {
            return context.ReportSchedule.FirstOrDefault(x => x.ReportId == reportId);
        }

        public List<ReportSchedule> GetAllReportSchedules(ApplicationDbContext context)
        {
            return context.ReportSchedule.ToList();
        }

    }
}
