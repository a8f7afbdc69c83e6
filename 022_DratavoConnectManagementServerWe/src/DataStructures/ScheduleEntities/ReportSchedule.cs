using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities
{
    /// <summary>
    /// Scheduled delivery of a report by email, Slack, CSV or PDF (table dbo.ReportSchedules).
    /// </summary>
    public class ReportSchedule : IDatabaseEntity
    {
        public int Id { get; set; }

        public int ReportId { get; set; }

        public DateTimeOffset StartDate { get; set; }

        public ReportScheduleOccurence ReportScheduleOccurence { get; set; }

        public int OccurenceFrequency { get; set; }

        public RelativeDay RelativeDay { get; set; }

        public string EmailSubject { get; set; }

        public string EmailBody { get; set; }

        public string[] EmailRecipients { get; set; }

        /// <summary>
        /// Stored form of EmailRecipients, joined with commas like the e-mail templates.
        /// </summary>
        public string RecipientsString
        {
            get => string.Join(",", EmailRecipients ?? new string[0]);
            set => EmailRecipients = value.Split(',');
        }

        public int DayOfWeek { get; set; }

        public int DayOfMonth { get; set; }

        public bool ExportCsv { get; set; }

        public bool ExportPdf { get; set; }

        public string TimeZoneId { get; set; }

        public int? SlackMessageTemplateId { get; set; }

        public virtual SlackMessageTemplate SlackMessageTemplate { get; set; }
    }
}
