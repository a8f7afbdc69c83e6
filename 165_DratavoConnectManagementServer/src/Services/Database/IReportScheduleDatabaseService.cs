/*
 * Declares persistence for report schedules. A schedule is created from separate fields and
 * updated from a ReportScheduleView. It can be read by its own id or by its report's id, and
 * deletion goes by report id.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface IReportScheduleDatabaseService
{
    /// <summary>
    /// Takes the whole schedule as arguments: recurrence kind, frequency, relative day, day of week
    /// and day of month, mail recipients, subject and body, CSV and PDF flags, a time zone id, and
    /// a Slack channel and message.
    /// </summary>
    ReportSchedule AddReportSchedule(ApplicationDbContext context, int reportId, DateTimeOffset startDate, ReportScheduleOccurence reportScheduleOccurence, int occurenceFrequency, RelativeDay relativeDay, string[] recipients, string subject, string body, int dayOfWeek, int dayOfMonth, bool exportCsv, bool exportPdf, string timezoneId, string slackChannel, string slackMessage);
    ReportSchedule UpdateReportSchedule(ApplicationDbContext context, int reportId, ReportScheduleView updatedReportsSchedule);
    void DeleteReportSchedule(ApplicationDbContext context, int reportId);
    ReportSchedule GetReportSchedule(ApplicationDbContext context, int reportScheduleId);
    ReportSchedule GetReportScheduleByReportId(ApplicationDbContext context, int reportId);
    List<ReportSchedule> GetAllReportSchedules(ApplicationDbContext context);
}
