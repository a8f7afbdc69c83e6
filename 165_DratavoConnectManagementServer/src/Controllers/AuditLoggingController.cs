using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.DocGeneration;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Audit Logging Controller
    /// </summary>
	  public class AuditLoggingController : BaseApiController
  {
    #region CONSTRUCTOR

    /// <summary>
    /// All three services are injected; the security service is needed only for per-user
    /// preferences when exporting spreadsheets.
    /// </summary>
    public AuditLoggingController(IAuditLoggingService auditLoggingService, IReportGenerator reportGenerator, ISecurityService securityService)
    {
      AuditLoggingService = auditLoggingService;
      ReportGenerator = reportGenerator;
      SecurityService = securityService;
    }

    #endregion

    #region PROPERTIES

    private IAuditLoggingService AuditLoggingService { get; }
    private IReportGenerator ReportGenerator { get; }
    private ISecurityService SecurityService { get; }

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Retrieve a list of audit log events
    /// </summary>
    /// <param name="fromDate">From date.</param>
    /// <param name="toDate">To date.</param>
    /// <param name="source">Audit log event source.</param>
    /// <param name="userId">User ID.</param>
    /// <param name="deletedUsersOnly">Get audit log of users that don't exist anymore (users that were deleted).</param>
    /// <param name="sortProperty">viewModel property name to apply sorting on end user logic(ordering ascending)</param>
    /// <param name="sortAsc">asc - true/false</param>
    /// <param name="skip">json request count to skip forward.</param>
    /// <param name="take">
    /// json request count to take from skiped json forward. <para />
    /// Note: combination of skip and take
    /// </param>
    /// <returns>
    /// On success HttpStatusCode.OK with list of audit log event view.
    /// </returns>
    /// <exception cref="InvalidArgumentException">paginateOptions</exception>
    /// <exception cref="PermissionDeniedException"></exception>
    [ConnectAuthorize(PermissionTypes.SystemLogs, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<AuditLogEventView>), Description = "On success, return list of audit events")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid sort or paginate parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/audit-logging")]
    [HttpGet]
    public async Task<IActionResult> GetAuditEventsAsync(
      [FromQuery(Name="fromDate")] DateTimeOffset? fromDate = null,
      [FromQuery(Name = "toDate")] DateTimeOffset? toDate = null,
      [FromQuery(Name = "source")] AuditSource? source = null,
      [FromQuery(Name = "userId")] int? userId = null,
      [FromQuery(Name = "deletedUsersOnly")] bool deletedUsersOnly = false,
      [FromQuery] string sortProperty = null,
      [FromQuery] bool sortAsc = true,
      [FromQuery] int skip = 0,
      [FromQuery] int take = 100
    )
    {
      // Filters, sorting and paging are bundled into one options object; its validation is what
      // raises InvalidArgumentException for bad sort or paging values.
      var auditLogPageOptions =
                new AuditLogEventPageOptions(fromDate, toDate, source, userId, deletedUsersOnly, sortProperty, sortAsc, skip, take);

      var result = await AuditLoggingService.GetAuditEventsAsync(auditLogPageOptions).ConfigureAwait(false);
      var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);
      // The header is set after the response object is built but before it is returned, so it
      // still goes out with the response. Clients read the overall count from "total-count".
      Response.Headers.Add("total-count", result.TotalCount.ToString());
      return response;
    }

    /// <summary>
    /// Export audit log events.
    /// </summary>
    /// <param name="fromDate">Retrieve all audit log events from that date.</param>
    /// <param name="toDate">Retrieve all audit log events up to last log event or this date if present.</param>
    /// <param name="source">Audit log event source.</param>
    /// <param name="userId">User ID.</param>
    /// <param name="deletedUsersOnly">Get audit log of users that don't exist anymore (users that were deleted).</param>
    /// <param name="sortProperty">viewModel property name to apply sorting on end user logic(ordering ascending)</param>
    /// <param name="sortAsc">asc - true/false</param>
    /// <param name="docType">
    /// doc type - pdf/csv/xlsx
    /// </param>
    /// <returns>On success return file with requested document type.</returns>
    /// <exception cref="InvalidArgumentException">paginateOptions</exception>
    /// <exception cref="PermissionDeniedException"></exception>
    [ConnectAuthorize(PermissionTypes.SystemLogs, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid sort or paginate parameters")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
    [Route("api/audit-logging/doc")]
    [HttpGet]
    public async Task<IActionResult> ExportAuditEventsAsync(
      [FromQuery(Name = "fromDate")] DateTimeOffset? fromDate = null,
      [FromQuery(Name = "toDate")] DateTimeOffset? toDate = null,
      [FromQuery(Name = "source")] AuditSource? source = null,
      [FromQuery(Name = "userId")] int? userId = null,
      [FromQuery(Name = "deletedUsersOnly")] bool deletedUsersOnly = false,
      [FromQuery] string sortProperty = null,
      [FromQuery] bool sortAsc = true,
      [FromQuery] DocType docType = default
    )
    {
      // Exports are not paged by the caller: they always start at row 0 and are capped at the
      // configured report row limit, so events past that limit are left out of the file.
      var take = MSParameterInfo.ReportRowLimit;
                var auditLogPageOptions =
                    new AuditLogEventPageOptions(fromDate, toDate, source, userId, deletedUsersOnly, sortProperty, sortAsc, 0, take);

      var result = await AuditLoggingService.GetAuditEventsAsync(auditLogPageOptions).ConfigureAwait(false);
      // The generator holds the data between this call and the write below, so the data must be
      // set before either export path runs.
      ReportGenerator.SetAuditLoggingEventsData(result.Items);

      if (docType == DocType.Excel)
      {
        // Preferences are read now, while the request is still active, because the callback below
        // runs later while the response body streams.
        var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                // The spreadsheet is written straight into the response stream instead of being
                // buffered first.
                return new FileStreamCallbackResult("application/vnd.ms-excel", "AuditReport.xlsx", async stream =>
                {
                    await ReportGenerator.WriteExcelReport(stream, userPreferences, "AuditReport");
                    // The export is recorded only after the write succeeds; a failed write leaves
                    // no audit entry for it.
                    AuditLoggingService.AuditLogsExported(docType, deletedUsersOnly);
                });
      }

      // Any other doc type, including the default value, goes through the generic stream export,
      // which also picks the file name.
      var (fileStream, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "AuditReport", true);
      AuditLoggingService.AuditLogsExported(docType, deletedUsersOnly);
      // The stream is rewound because the generator leaves its position at the end; without this
      // the download would be empty.
      fileStream.Seek(0, SeekOrigin.Begin);

      return File(fileStream, "application/octet-stream", fileName);
    }

    #endregion
  }
}
