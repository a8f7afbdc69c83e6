using Serilog;
using Dratavo.IoT.ManagementServer.DataStructures.AuditLogging;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.Services.DocGeneration;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.AuditLogging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// Exposes audit log events as a paged list and as downloadable reports; both endpoints need
    /// the AuditLog_View view permission.
    /// </summary>
    public class AuditLoggingController : BaseApiController
    {
        public AuditLoggingController(IAuditLoggingService auditLoggingService, IReportGenerator  reportGenerator, ISecurityService securityService)
        {
            AuditLoggingService = auditLoggingService;
            ReportGenerator = reportGenerator;
            SecurityService = securityService;
        }

        private IAuditLoggingService AuditLoggingService { get; }
        private ISecurityService SecurityService { get;  }
        private IReportGenerator ReportGenerator { get; }

        /// <summary>
        /// Export audit logging event to doc.
        /// </summary>
        /// <param name="fromDate">The audit logging from time.</param>
        /// <param name="toDate">The audit logging from to.</param>
        /// <param name="source">The audit source, can be null or empty which mean all audit source.</param>
        /// <param name="userId">The user id which trigger the audit event.</param>
        /// <param name="deletedUsersOnly">Retrieve deleted users events only.</param>
        /// <param name="sortProperty">The sort property name</param>
        /// <param name="sortAsc">The sort by ASC or DESC.</param>
        /// <param name="docType">The  document type.</param>
        [ConnectAuthorize(PermissionTypes.AuditLog_View, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid sort or paginate parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/audit-logging/doc")]
        [HttpGet]
        public async Task<IActionResult> ExportAuditEventsAsync(
            [FromQuery(Name = nameof(fromDate))] DateTimeOffset? fromDate = null,
            [FromQuery(Name = nameof(toDate))] DateTimeOffset? toDate = null,
            [FromQuery(Name = nameof(source))] AuditSource? source = null,
            [FromQuery(Name = nameof(userId))] int? userId = null,
            [FromQuery(Name = nameof(deletedUsersOnly))] bool deletedUsersOnly = false,
            [FromQuery(Name = nameof(sortProperty))] string sortProperty = null,
            [FromQuery(Name = nameof(sortAsc))] bool sortAsc = true,
            [FromQuery(Name = nameof(docType))] DocType docType = default)
        {
            // The export always starts at the first row and is capped at
            // MSParameterInfo.ReportRowLimit, so a report holds at most that many events, whatever
            // paging the list endpoint uses.
            var options = new AuditLogEventPageOptions(
                fromDate,
                toDate,
                source,
                userId,
                deletedUsersOnly,
                sortProperty,
                sortAsc,
                skip: 0,
                MSParameterInfo.ReportRowLimit);

            var result = await AuditLoggingService.GetAuditEventsAsync(options).ConfigureAwait(false);

            // The generator is loaded with the page before either branch runs, because both the
            // Excel callback and ExportReportToStream read from it rather than from the result.
            ReportGenerator.SetAuditLoggingEventsData(result.Items);

            if (docType == DocType.Excel)
            {
                // Preferences are read before the callback is built, while the request's database
                // context and token user are still available.
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);

                // The workbook is written straight into the response stream by the callback, so
                // nothing is produced until the framework executes the result after this method
                // returns.
                return new FileStreamCallbackResult("application/vnd.ms-excel", "AuditReport.xlsx", async (stream) =>
                {
                    await ReportGenerator.WriteExcelReport(stream, userPreferences, "AuditReport");
                    // In the Excel path the export is recorded only after the workbook has been
                    // written; if writing throws, no export event is logged.
                    AuditLoggingService.AuditLogsExported(docType, deletedUsersOnly);
                });
            }
            else
            {
                // For other document types the whole report is built in memory first, so the
                // export is recorded here before any bytes reach the client.
                var (fileStream, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "AuditReport", true);

                AuditLoggingService.AuditLogsExported(docType, deletedUsersOnly);

                // Writing the report leaves the position at the end of the stream; without
                // rewinding, File would send an empty body.
                fileStream.Seek(0, System.IO.SeekOrigin.Begin);

                return File(fileStream, "application/octet-stream", fileName);
            }
        }

        /// <summary>
        /// Get the audit logging event.
        /// </summary>
        /// <param name="fromDate">The audit logging from time.</param>
        /// <param name="toDate">The audit logging from to.</param> 
        /// <param name="source">The audit source, can be null or empty which mean all audit source.</param>
        /// <param name="userId">The user id which trigger the audit event.</param>
        /// <param name="deletedUsersOnly">Retrieve deleted users events only.</param>
        /// <param name="sortProperty">The sort property name</param>
        /// <param name="sortAsc">The sort by ASC or DESC.</param>
        /// <param name="skip">The number of records to skip.</param>
        /// <param name="take">The number of records to take.</param>
        [ConnectAuthorize(PermissionTypes.AuditLog_View, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<AuditLogEventView>), Description = "On success, return list of audit events")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid sort or paginate parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/audit-logging")]
        [HttpGet]
        public async Task<IActionResult> GetAuditEventsAsync(
            [FromQuery(Name = nameof(fromDate))] DateTimeOffset? fromDate = null,
            [FromQuery(Name = nameof(toDate))] DateTimeOffset? toDate = null,
            [FromQuery(Name = nameof(source))] AuditSource? source = null,
            [FromQuery(Name = nameof(userId))] int? userId = null,
            [FromQuery(Name = nameof(deletedUsersOnly))] bool deletedUsersOnly = false,
            [FromQuery(Name = nameof(sortProperty))] string sortProperty = null,
            [FromQuery(Name = nameof(sortAsc))] bool sortAsc = true,
            [FromQuery(Name = nameof(skip))] int skip = 0,
            [FromQuery(Name = nameof(take))] int take = 100)
        {
            // Skip and take are passed through as given here, with take defaulting to 100 rows per
            // page.
            var options = new AuditLogEventPageOptions(
                fromDate,
                toDate,
                source,
                userId,
                deletedUsersOnly,
                sortProperty,
                sortAsc,
                skip,
                take);


            var result = await AuditLoggingService.GetAuditEventsAsync(options).ConfigureAwait(false);

            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);
            // The total number of matching events goes in a header so clients can page without a
            // separate count call, since the body only holds the current page.
            Response.Headers.Add("total-count", result.TotalCount.ToString());

            return response;
        }
    }
}
