/*
 * ReportsController exposes HTTP endpoints for report data: paged historical-data queries,
 * bucketed history for one device property, create/update/delete/list of saved report definitions
 * and of their schedules, and export of historical data as a zipped CSV, a PDF or an Excel
 * workbook. Each action checks permissions through its ConnectAuthorize attribute, then hands the
 * inherited DatabaseContext and the request values to DataReportingService. The export action is
 * the only multi-step path. It validates the document type, resolves the saved report's name,
 * fetches rows up to MSParameterInfo.ReportRowLimit, and loads the measurement-system setting and
 * the user's preference. It then passes all of these to ReportGenerator.SetData, which must run
 * before any Get*Report, WriteExcelReport, RowCount or ColCount call on that shared generator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Asp.Versioning;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DocGeneration;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;
using Microsoft.AspNetCore.StaticFiles;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class ReportsController : BaseApiController
    {
        #region Fields

        /// <summary>
        /// The logger is scoped to the declaring type of the running static initializer, which is
        /// ReportsController, so every event from this class carries it as source context.
        /// </summary>
        private static readonly ILogger Log = global::Serilog.Log.ForContext(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Used as the download name for exports that are not current-state reports, as the zip
        /// entry name for every CSV export, and as the base name for every PDF export.
        /// </summary>
        const string REPORTNAME_HISTORICAL = "HistoricalData";
        /// <summary>
        /// Used as the download name only for CSV and Excel exports whose query reports
        /// IsItForCurrentStateReport().
        /// </summary>
        const string REPORTNAME_CURRENT = "CurrentState";

        #endregion

        #region Constructors

        /// <summary>
        /// All dependencies arrive through the constructor and are stored unchanged; no action here
        /// checks any of them for null.
        /// </summary>
        public ReportsController(
            IDataReportingService dataReportingService,
            IReportGenerator reportGenerator,
            ISettingsDatabaseService settingsDatabaseService,
            ISecurityService securityService,
            IAuditLoggingService auditLoggingService)
        {
            DataReportingService = dataReportingService;
            ReportGenerator = reportGenerator;
            SettingsDatabaseService = settingsDatabaseService;
            SecurityService = securityService;
            AuditLoggingService = auditLoggingService;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Unlike the other dependencies, this property has a public setter, so it can be replaced
        /// after construction; every action reads it at call time.
        /// </summary>
        public IDataReportingService DataReportingService { get; set; }

        #endregion

        #region Private Properties

        private IReportGenerator ReportGenerator { get; }

        private ISettingsDatabaseService SettingsDatabaseService { get; }

        private ISecurityService SecurityService { get; }

        private IAuditLoggingService AuditLoggingService { get; }

        #endregion

        #region Api Methods

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Read)]
        [Route("api/reports/historical-data")]
        [Route("api/v1/reports/historical-data")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<HistoricalDataEntryView>), Description = "On success, return historical data entries")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query or skip/take parameters.")]
        [SwaggerResponse(HttpStatusCode.ServiceUnavailable, typeof(ErrorView), Description = "Repository is unavailable.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        [PublicApiMethod]
        public async Task<IActionResult> GetHistoricalData(
            [FromBody] HistoricalDataQueryView historicalDataQuery,
            [FromQuery] int? skip = 0,
            [FromQuery] int? take = 1000,
            CancellationToken cancellationToken = default)
        {
            // Passes true as the third argument, where the export path passes false. skip and take
            // default to 0 and 1000 when absent, so a bare POST returns at most the first 1000
            // entries. The tuple's second item is returned next to the page rather than inside it.
            var (entriesResult, totalCount) = await DataReportingService.GetHistoricalDataAsync(
                DatabaseContext, historicalDataQuery, true, skip!.Value, take!.Value, cancellationToken);

            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, entriesResult);
            // The count travels in a total-count header instead of the body, so the body stays a
            // plain list. The header is added before the action returns, while the response has
            // not started yet.
            Response.Headers.Add("total-count", totalCount.ToString());

            return response;
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Read)]
        [Route("api/reports/property-history")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(PropertyHistoryView), Description = "On success, return historical data entries")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid parameters.")]
        [SwaggerResponse(HttpStatusCode.ServiceUnavailable, typeof(ErrorView), Description = "Repository is unavailable.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        public IActionResult GetPropertyHistory(
           [FromQuery] int deviceId,
            [FromQuery] string propertyName,
            [FromQuery] int numBuckets,
            [FromQuery] WebEntities.ChartEntities.ChartTimeInterval bucketTimeInterval)
        {
            // The view echoes the request inputs back and is then filled in place by the service;
            // the service call returns nothing that is used here.
            PropertyHistoryView result = new PropertyHistoryView();
            result.DeviceId = deviceId;
            result.PropertyName = propertyName;
            result.NumBuckets = numBuckets;
            // The bucket interval is stored as the enum member's name rather than its numeric
            // value.
            result.BucketTimeInterval = bucketTimeInterval.ToString();
            // Data starts as an empty list so the service can add items to it; if the service adds
            // none, the client still gets an empty array rather than null.
            result.Data = new List<DataItem>();
            DataReportingService.GetPropertyHistory(DatabaseContext, result);
            return Ok(result);
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(SavedReportQueryView), Description = "On success, return addedReport")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/reports/report-info")]
        [HttpPost]
        [DbContextTransactionFilter]
        public IActionResult CreateReportInfo([FromBody] SavedReportQueryView addReport)
        {
            // The Location value is built from the ReportId on the object the service returns, not
            // from the request body, so it reflects the id assigned on insert.
            var addedReport = DataReportingService.AddReportInfo(DatabaseContext, addReport);
            return Created($"{"api/reports/report-info/"}{addedReport.ReportId}", addedReport);
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/reports/report-info")]
        [HttpPut]
        [DbContextTransactionFilter]
        public IActionResult UpdateReportInfo([FromBody] SavedReportQueryView updatedReport)
        {
            // The whole SavedReportQueryView is handed to the service; the response has no body,
            // and any rejection reaches the client only as an exception thrown by the service.
            DataReportingService.UpdateReportInfo(DatabaseContext, updatedReport);
            return Ok();
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid report id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        [Route("api/reports/report-info/{savedReportId:int}")]
        [HttpDelete]
        public async Task<IActionResult> DeleteReportInfo([FromRoute(Name = "savedReportId")] int savedReportId)
        {
            // The id comes from the route, which only matches integers, so non-numeric ids never
            // reach this method.
            await DataReportingService.DeleteReportAsync(DatabaseContext, savedReportId);
            return Ok();
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<SavedReportQueryView>), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/reports/report-info")]
        [HttpGet]
        public async Task<IActionResult> GetSavedReports(
            [FromQuery] ReportItemsQuery itemsQuery,
            CancellationToken cancellationToken = default)
        {
            // The service result carries both the page of Items and TotalCount; the header is
            // filled the same way as in GetHistoricalData.
            var result = await DataReportingService.GetSavedReportsAsync(DatabaseContext, itemsQuery, cancellationToken);

            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);
            Response.Headers.Add("total-count", result.TotalCount.ToString());

            return response;
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Read)]
        [Route("api/reports/historical-data/doc")]
        [Route("api/v1/reports/historical-data/doc")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return download pdf file")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query parameter.")]
        [SwaggerResponse(HttpStatusCode.ServiceUnavailable, typeof(ErrorView), Description = "Repository is unavailable.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        [PublicApiMethod]
        public async Task<IActionResult> GenerateHistoricalDataDoc(
            [FromBody] HistoricalDataQueryView query,
            [FromQuery] bool includeSpecificProperties = false,
            [FromQuery] DocType docType = DocType.CSV,
            CancellationToken cancellationToken = default)
        {
            // Model binding can turn a numeric query value such as docType=99 into an undefined
            // DocType, so this check rejects such values before any data is loaded.
            if (!Enum.IsDefined(typeof(DocType), docType))
            {
                Log.Error("Invalid document type: {DocType}", docType);
                throw new InvalidArgumentException(ErrorCode.InvalidDocumentType, "Invalid document type");
            }

            // reportName stays null when the query names no saved report, or when the lookup
            // returns null through the ?. operator. The null is then passed on to the audit log.
            string reportName = null;
            if (query.ReportId != null)
            {
                var savedReport = await DataReportingService.GetSavedReportByReportIdAsync(DatabaseContext,
                    query.ReportId.Value, cancellationToken);
                reportName = savedReport?.Name;
            }

            // Export is not paged by the caller: it always starts at row 0 and is capped at
            // ReportRowLimit. The total count in Item2 is ignored.
            var queryResult = await DataReportingService.GetHistoricalDataAsync(
                DatabaseContext, query, false, skip: 0, take: MSParameterInfo.ReportRowLimit, cancellationToken);

            var entriesResult = queryResult.Item1;
            // Both the global measurement-system setting and the current user's preference are
            // looked up on every export and handed to the generator together with the rows.
            var measurementSystemConfig = SettingsDatabaseService.FindSettingByName<MeasurementSystemConfig>(DatabaseContext, "MeasurementSystemConfig");
            var currentUserMSPreferences = SecurityService.GetUserPreferredMeasurementSystem(DatabaseContext, TokenUser.UserId);

            // SetData fixes the generator's state for this request; every later generator call and
            // RowCount/ColCount read depends on it running first.
            ReportGenerator.SetData(measurementSystemConfig, currentUserMSPreferences, entriesResult, query.IncludedNoIndexPropertyIds, query.UtcOffset);
            // Checked after the database work and before rendering, so a request that is already
            // cancelled skips document generation.
            cancellationToken.ThrowIfCancellationRequested();

            switch (docType)
            {
                // The or pattern lets CSV and PDF share one branch, which differs only in how
                // stream, contentType and fileName are set.
                case DocType.CSV or DocType.PDF:
                    Stream stream;
                    string contentType;
                    string fileName;

                    if (docType == DocType.CSV)
                    {
                        // The CSV text goes into an archive entry that is always named
                        // HistoricalData.csv, while the outer download name switches between
                        // CurrentState.zip and HistoricalData.zip.
                        stream = ReportGenerator.GetCSVReport().ZipStringToStream(REPORTNAME_HISTORICAL + ".csv");
                        contentType = "application/zip";
                        fileName = $"{(query.IsItForCurrentStateReport() ? REPORTNAME_CURRENT : REPORTNAME_HISTORICAL)}.zip";
                    }
                    else // docType == DocType.Pdf
                    {
                        stream = ReportGenerator.GetPDFReport();
                        contentType = "application/pdf";
                        // GetFileNameWithoutExtension leaves "HistoricalData" unchanged, and the
                        // enum name is lower-cased. For PDF this always yields HistoricalData.pdf,
                        // even for current-state queries.
                        fileName = Path.GetFileNameWithoutExtension(REPORTNAME_HISTORICAL) + "." + docType.ToString().ToLower();
                    }

                    // The PDF or CSV has been fully generated at this point, so RowCount and
                    // ColCount describe the finished document.
                    Log.Information("{DocType} report with {ReportGeneratorRowCount} rows, {ReportGeneratorColCount} cols generated",
                        docType, ReportGenerator.RowCount, ReportGenerator.ColCount);
                    // The audit entry is written before the file is sent; a later cancellation at
                    // the next line does not undo it.
                    AuditLoggingService.HistoricalDataExported(docType, reportName);
                    cancellationToken.ThrowIfCancellationRequested();

                    // Rewinding is needed because File streams from the stream's current position;
                    // if generation or zipping left the position at the end, the download would be
                    // empty.
                    stream.Seek(0, SeekOrigin.Begin);
                    // File takes the stream and disposes it after writing the response, so the
                    // stream is not disposed here.
                    return File(stream, contentType, fileName);

                case DocType.Excel:
                    // For Excel this log and the audit entry run before the workbook is written,
                    // so the counts here reflect only what SetData produced.
                    Log.Information("{DocType} report with {ReportGeneratorRowCount} rows, {ReportGeneratorColCount} cols generated",
                        docType, ReportGenerator.RowCount, ReportGenerator.ColCount);
                    AuditLoggingService.HistoricalDataExported(docType, reportName);
                    // This is the last cancellation check for Excel; the token is not passed into
                    // the callback below.
                    cancellationToken.ThrowIfCancellationRequested();

                    // The base name has no extension because it is used twice: with ".xlsx" as the
                    // download name, and bare as an argument to WriteExcelReport.
                    fileName = (query.IsItForCurrentStateReport() ? REPORTNAME_CURRENT : REPORTNAME_HISTORICAL);

                    // The full user preferences are read only on the Excel path and are captured
                    // by the callback.
                    var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                    // The workbook is not built inside this method; WriteExcelReport runs only
                    // when the callback handed to FileStreamCallbackResult is invoked with a
                    // stream.
                    return new FileStreamCallbackResult("application/vnd.ms-excel", fileName + ".xlsx", async (stream) =>
                    {
                        await ReportGenerator.WriteExcelReport(stream, userPreferences, fileName);
                        // Logged a second time after writing, so these counts reflect the
                        // generator's state once the workbook has been produced.
                        Log.Information("{DocType} report with {ReportGeneratorRowCount} rows, {ReportGeneratorColCount} cols generated",
                            docType, ReportGenerator.RowCount, ReportGenerator.ColCount);
                        return;
                    });

                default:
                    // Reached only for DocType members that are defined but have no branch here,
                    // because undefined values were already rejected at the start of the method.
                    throw new Exception($"unknown {nameof(DocType)} = {docType}");
            }
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid report ids.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/reports/report-schedule/{reportId:int}")]
        [HttpPost]
        [DbContextTransactionFilter]
        public IActionResult ScheduleReport([FromRoute(Name = "reportId")] int reportId, [FromBody] ReportScheduleView reportSchedule)
        {
            // The schedule is attached to the report named by the route id; the body alone does
            // not pick the report.
            DataReportingService.ScheduleReport(DatabaseContext, reportId, reportSchedule);
            return Ok();
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid report ids.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid update parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/reports/report-schedule/{reportId:int}")]
        [HttpPut]
        [DbContextTransactionFilter]
        public IActionResult UpdateScheduledReport([FromRoute(Name = "reportId")] int reportId, [FromBody] ReportScheduleView updatedReportSchedule)
        {
            // Uses the same route as ScheduleReport but with PUT, and passes the route id together
            // with the replacement schedule.
            DataReportingService.UpdateScheduledReport(DatabaseContext, reportId, updatedReportSchedule);
            return Ok();
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid report ids.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/reports/report-schedule/{reportId:int}")]
        [HttpDelete]
        [DbContextTransactionFilter]
        public async Task<IActionResult> DeleteScheduledReport([FromRoute(Name = "reportId")] int reportId)
        {
            // Deletes the schedule addressed by the report id; this is separate from
            // DeleteReportInfo, which removes the saved report itself.
            await DataReportingService.DeleteScheduledReportAsync(DatabaseContext, reportId);
            return Ok();
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ReportScheduleView>), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/reports/report-schedules")]
        [HttpGet]
        public IActionResult GetReportSchedules()
        {
            // Returns every schedule in one response, with no paging and no total-count header.
            var reportSchedules = DataReportingService.GetReportSchedules(DatabaseContext);
            return Ok(reportSchedules);
        }

        [ConnectAuthorize(PermissionTypes.Reports, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ReportScheduleView), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid report id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/reports/report-schedule/{reportId:int}")]
        [HttpGet]
        public IActionResult GetReportScheduleByReportId([FromRoute(Name = "reportId")] int reportId)
        {
            // The lookup is keyed by report id rather than by a schedule id, matching the routes
            // used to create and update schedules.
            var reportSchedule = DataReportingService.GetReportScheduleByReportId(DatabaseContext, reportId);
            return Ok(reportSchedule);
        }

        #endregion
    }
}
