/*
 * Exposes a report schedule to the web API. The constructor copies a ReportSchedule field by field
 * and flattens its optional Slack message template into two plain strings. The schedule's timing
 * comes from several fields together: the start date, occurrence kind, frequency, relative day,
 * day of week and day of month. Delivery comes from email fields, CSV and PDF export flags and the
 * Slack fields.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ReportScheduleView
    {
        /// <summary>
        /// Lets the deserializers create an instance from a request body.
        /// </summary>
        public ReportScheduleView()
        {
        }

        /// <summary>
        /// reportSchedule must not be null; its fields are read without checks.
        /// </summary>
        public ReportScheduleView(ReportSchedule reportSchedule)
        {
            Id = reportSchedule.Id;
            StartDate = reportSchedule.StartDate;
            ReportId = reportSchedule.ReportId;
            ReportScheduleOccurence = reportSchedule.ReportScheduleOccurence;
            OccurenceFrequency = reportSchedule.OccurenceFrequency;
            RelativeDay = reportSchedule.RelativeDay;
            // Assigns the same array reference, so later changes to the source array's elements
            // are visible through this view too.
            EmailRecipients = reportSchedule.EmailRecipients;
            EmailSubject = reportSchedule.EmailSubject;
            EmailBody = reportSchedule.EmailBody;
            DayOfWeek = reportSchedule.DayOfWeek;
            DayOfMonth = reportSchedule.DayOfMonth;
            ExportCsv = reportSchedule.ExportCsv;
            ExportPdf = reportSchedule.ExportPdf;
            TimeZoneId = reportSchedule.TimeZoneId;
            // The null-conditional reads leave SlackMessage and SlackChannel null when the
            // schedule has no Slack template, rather than throwing.
            SlackMessage = reportSchedule.SlackMessageTemplate?.Message;
            SlackChannel = reportSchedule.SlackMessageTemplate?.Channel;
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("reportId")]
        [JsonPropertyName("reportId")]
        public int ReportId { get; set; }

        [JsonProperty("startDate")]
        [JsonPropertyName("startDate")]
        public DateTimeOffset StartDate { get; set; }

        /// <summary>
        /// Neither this enum nor RelativeDay has a converter attribute, so each serializer's
        /// default enum handling applies, which writes numbers.
        /// </summary>
        [JsonProperty("reportScheduleOccurence")]
        [JsonPropertyName("reportScheduleOccurence")]
        public ReportScheduleOccurence ReportScheduleOccurence { get; set; }

        /// <summary>
        /// Copied as given; nothing here checks that the frequency is positive.
        /// </summary>
        [JsonProperty("occurenceFrequency")]
        [JsonPropertyName("occurenceFrequency")]
        public int OccurenceFrequency { get; set; }

        [JsonProperty("relativeDay")]
        [JsonPropertyName("relativeDay")]
        public RelativeDay RelativeDay { get; set; }

        /// <summary>
        /// Plain ints with no range check here; for example, a day of month of 31 is passed on
        /// unchanged.
        /// </summary>
        [JsonProperty("dayOfWeek")]
        [JsonPropertyName("dayOfWeek")]
        public int DayOfWeek { get; set; }

        [JsonProperty("dayOfMonth")]
        [JsonPropertyName("dayOfMonth")]
        public int DayOfMonth { get; set; }

        [JsonProperty("scheduleDateAndTime")]
        [JsonPropertyName("scheduleDateAndTime")]
        public DateTimeOffset ScheduleDateAndTime { get; set; }

        [JsonProperty("emailRecipients")]
        [JsonPropertyName("emailRecipients")]
        public string[] EmailRecipients { get; set; }

        [JsonProperty("emailSubject")]
        [JsonPropertyName("emailSubject")]
        public string EmailSubject { get; set; }

        [JsonProperty("emailBody")]
        [JsonPropertyName("emailBody")]
        public string EmailBody { get; set; }

        [JsonProperty("exportCsv")]
        [JsonPropertyName("exportCsv")]
        public bool ExportCsv { get; set; }

        [JsonProperty("exportPdf")]
        [JsonPropertyName("exportPdf")]
        public bool ExportPdf { get; set; }

        /// <summary>
        /// Kept as an unvalidated string; nothing here resolves it to a time zone.
        /// </summary>
        [JsonProperty("timeZoneId")]
        [JsonPropertyName("timeZoneId")]
        public string TimeZoneId { get; set; }

        [JsonProperty("slackChannel")]
        [JsonPropertyName("slackChannel")]
        public string SlackChannel { get; set; }

        [JsonProperty("slackMessage")]
        [JsonPropertyName("slackMessage")]
        public string SlackMessage { get; set; }
    }
}
