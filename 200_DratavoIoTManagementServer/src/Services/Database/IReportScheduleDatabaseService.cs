using System;
using System.Collections.Generic;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Delivery schedules for reports. Add, update and delete are addressed by report id, and a
    /// single schedule can also be read by its own id.
    /// </summary>
    public interface IReportScheduleDatabaseService
    {
        /// <summary>
        /// Adding new report schedule to an existing report.
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="reportId">The actual report to which new report schedule is added.</param>
        /// <param name="reportScheduleOccurence">Report schedule occurence, where type of occurence can be daily/weekly/monthly.</param>
        /// <param name="occurenceFrequency">The frequency on which schedule is based on in terms of occurence.</param>
        /// <param name="relativeDay">The customized date where report schedule should be applied.</param>
        /// <param name="timezoneId">The timezone in which report schedule is scheduled.</param>
        ReportSchedule AddReportSchedule(ApplicationDbContext context, int reportId, DateTimeOffset startDate, ReportScheduleOccurence reportScheduleOccurence,
            int occurenceFrequency, RelativeDay relativeDay, string[] recipients, string subject, string body, int dayOfWeek, int dayOfMonth,
            bool exportCsv, bool exportPdf, string timezoneId, string slackChannel, string slackMessage);

        /// <summary>
        /// Takes the report id, not the schedule id, and applies the values from the view.
        /// </summary>
        ReportSchedule UpdateReportSchedule(ApplicationDbContext context, int reportId, ReportScheduleView updatedReportsSchedule);

        ///<summary>
        /// Deleting report schedule from an existing report.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="reportId">Report, where report schedule needs to be removed.</param>
        void DeleteReportSchedule(ApplicationDbContext context, int reportId);

        /// <summary>
        /// Getting report schedule by id.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="reportScheduleId">Unique id of report schedule.</param>
        ReportSchedule GetReportSchedule(ApplicationDbContext context, int reportScheduleId);

        /// <summary>
        /// Getting report schedule by report id.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="reportId">Unique id of report.</param>
        ReportSchedule GetReportScheduleByReportId(ApplicationDbContext context, int reportId);

        /// <summary>
        /// Getting all report schedules stored in database
        /// </summary>
        /// <param name="context">Database context.</param>
        List<ReportSchedule> GetAllReportSchedules(ApplicationDbContext context);
    }
}
