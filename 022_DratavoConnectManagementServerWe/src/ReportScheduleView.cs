/*
 * Moves a report schedule between the ReportSchedule data structure and web clients. It covers
 * when the schedule starts, how it recurs and on which day, and how results are delivered: email
 * recipients, subject and body, CSV and PDF export flags, and a Slack message and channel. The
 * parameterless constructor is for deserialization. The other copies from a ReportSchedule and
 * flattens its Slack message template into two plain string properties.
 */
using System;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;
using JsonIncludeAttribute = System.Text.Json.Serialization.JsonIncludeAttribute;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ReportScheduleView
    {
        public ReportScheduleView()
        {
        }

        /// <summary>
        /// reportSchedule must not be null, because every member except the Slack template is read
        /// without a null check.
        /// </summary>
        public ReportScheduleView(ReportSchedule reportSchedule)
        {
            Id = reportSchedule.Id;
            StartDate = reportSchedule.StartDate;
            ReportId = reportSchedule.ReportId;
            ReportScheduleOccurence = reportSchedule.ReportScheduleOccurence;
            OccurenceFrequency = reportSchedule.OccurenceFrequency;
            RelativeDay = reportSchedule.RelativeDay;
            EmailRecipients = reportSchedule.EmailRecipients;
            EmailSubject = reportSchedule.EmailSubject;
            EmailBody = reportSchedule.EmailBody;
            DayOfWeek = reportSchedule.DayOfWeek;
            DayOfMonth = reportSchedule.DayOfMonth;
            ExportCsv = reportSchedule.ExportCsv;
            ExportPdf = reportSchedule.ExportPdf;
            TimeZoneId = reportSchedule.TimeZoneId;
            // When the schedule has no Slack message template, both SlackMessage and SlackChannel
            // become null instead of throwing.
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

        [JsonProperty("reportScheduleOccurence")]
        [JsonPropertyName("reportScheduleOccurence")]
        public ReportScheduleOccurence ReportScheduleOccurence { get; set; }

        /// <summary>
        /// Copied as a plain int, with no range check in this class.
        /// </summary>
        [JsonProperty("occurenceFrequency")]
        [JsonPropertyName("occurenceFrequency")]
        public int OccurenceFrequency { get; set; }

        [JsonProperty("relativeDay")]
        [JsonPropertyName("relativeDay")]
        public RelativeDay RelativeDay { get; set; }

        /// <summary>
        /// DayOfWeek and DayOfMonth are plain ints here, not the System.DayOfWeek enum, and this
        /// class checks neither range.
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
        /// Kept as the given string; nothing here checks it against a time zone database.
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
