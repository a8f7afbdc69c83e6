/*
 * Serves the HTTP API for network inventory: saved reports, each report's summary and devices, and
 * an inventory-wide summary and device list. Most actions first ask INetworkInventoryService
 * whether the network inventory feature toggle is on and throw otherwise. The actions then pass
 * the inherited DatabaseContext to the service and wrap the returned entities in view types. List
 * actions return one page and put the total match count, and sometimes statistics, in response
 * headers. Export actions load the unpaged data into the shared IReportGenerator and then write
 * it, either lazily for Excel or into a stream for other document types, logging each export
 * through IAuditLoggingService.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.Services.DocGeneration;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.UserEntities;
using System.Net;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// DatabaseContext, TokenUser, Request and Response are used throughout but are not declared
    /// here, so they come from BaseApiController; every action relies on them being set for the
    /// current request.
    /// </summary>
    public class NetworkInventoryController : BaseApiController
    {
        /// <summary>
        /// Takes all four collaborators by constructor injection and keeps each in a get-only
        /// property, so no action can replace a service while a request is running.
        /// </summary>
        public NetworkInventoryController(INetworkInventoryService networkInventoryService, IReportGenerator reportGenerator, IAuditLoggingService auditLoggingService, ISecurityService securityService)
        {
            NetworkInventoryService = networkInventoryService;
            ReportGenerator = reportGenerator;
            SecurityService = securityService;
            AuditLoggingService = auditLoggingService;
        }

        private INetworkInventoryService NetworkInventoryService { get; }
        /// <summary>
        /// Used in two steps by every export action: a Set...Data call loads rows and column
        /// settings, then a later write call produces the document. The write calls take no row
        /// data, so that order must be kept.
        /// </summary>
        private IReportGenerator ReportGenerator { get; }
        private ISecurityService SecurityService { get; }
        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// Start search for report, return estimated time of search completion
        /// </summary>
        /// <returns>Return search start result view</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(NetworkInventorySearchStartResultView), Description = "Estimated time, required for a started search")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Search cannot be started (search config invalid)")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Report id is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/start-search")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.Execute)]
        public async Task<IActionResult> StartSearchAsync([FromRoute(Name = "id")] int id)
        {
            // The toggle is read through the request's DatabaseContext on every call rather than
            // cached, so switching the feature off takes effect on the next request. When it is
            // off, the action stops here before touching any report data.
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                // Throws the UnauthorizedAccessException from the project's exception namespace,
                // the one that accepts an ErrorCode, so the caller can tell a disabled feature
                // apart from other failures.
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // Passes the caller's user id from the token along with the report id, so the service
            // knows who started the search; the boolean literal is passed to the service as it
            // stands.
            var result = await NetworkInventoryService.StartSearchForReportAsync(DatabaseContext, id, TokenUser.UserId, true).ConfigureAwait(false);
            // Wraps the service result in a view whose documented purpose is to report the
            // estimated time until the search finishes; the search itself is not awaited here.
            return Ok(new NetworkInventorySearchStartResultView(result));
        }

        /// <summary>
        /// Retrieve all reports.
        /// </summary>
        /// <returns>Return list of report views</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventoryReportView>), Description = "On success, return reports")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        public async Task<IActionResult> GetReportsAsync([FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // Bundles filter text, sort property, direction and paging into typed options that
            // name both the view type and the entity type. With no query string a client gets skip
            // 0 and take 100, the first hundred reports.
            var options = new PageOptions<NetworkInventoryReportView, InventoryReport>(query, sortProperty, sortAsc, skip, take);
            var reports = await NetworkInventoryService.GetReportsPageAsync(DatabaseContext, options).ConfigureAwait(false);
            // Both the page and its Items are null-checked, so a missing page is sent as an empty
            // JSON list rather than null. Each entity is turned into a NetworkInventoryReportView
            // before the response is built.
            var results = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, reports?.Items?.Select(x => new NetworkInventoryReportView(x)).ToList() ?? new List<NetworkInventoryReportView>());
            // The total-count header holds the count of all matching reports, not of this page, so
            // clients can work out paging themselves: a TotalCount of 250 with take 100 means
            // three pages, at skip 0, 100 and 200.
            Response.Headers.Add("total-count", reports.TotalCount.ToString());
            return results;
        }

        /// <summary>
        /// Save a report.
        /// </summary>
        /// <returns>Return saved inventory report view</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.Execute)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(NetworkInventoryReportView), Description = "On success, return created report")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(NetworkInventoryReportView), Description = "Invalid report input")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports")]
        [HttpPost]
        public async Task<IActionResult> AddReportAsync([FromBody] NetworkInventoryReportView editViewModel)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // The service builds and stores the entity from the posted view and returns it, so the
            // id used in the Location below is the stored one, not anything the client sent.
            var report = await NetworkInventoryService.CreateReportByViewAsync(DatabaseContext, editViewModel).ConfigureAwait(false);
            // Answers 201 Created with a Location path built from the new id, for example
            // /api/network-inventory/reports/42, and echoes the stored report as a view.
            return Created($"/api/network-inventory/reports/{report.Id}", new NetworkInventoryReportView(report));
        }

        /// <summary>
        /// Retrieve a specific report.
        /// </summary>
        /// <returns>Return the inventory report</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(NetworkInventoryReportView), Description = "On success, return report")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Report not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}")]
        [HttpGet]
        public async Task<IActionResult> GetReportAsync([FromRoute(Name = "id")] int id)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // The boolean literal passed here is false, while the export actions call the same
            // method with true; the report is wrapped in a view without further checks.
            var report = await NetworkInventoryService.GetReportAsync(DatabaseContext, id, false).ConfigureAwait(false);
            return Ok(new NetworkInventoryReportView(report));
        }

        /// <summary>
        /// Update a specific report.
        /// </summary>
        /// <returns>Return updated inventory report view</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.Edit)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(NetworkInventoryReportView), Description = "On success, return updated report")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(NetworkInventoryReportView), Description = "Invalid report input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Report not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}")]
        [HttpPut]
        public async Task<IActionResult> UpdateReportAsync([FromRoute(Name = "id")] int id, [FromBody] NetworkInventoryReportView editViewModel)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // The route id and the body view go to the service together, so the id in the URL
            // picks the report and the body supplies the new values; the stored result is
            // returned.
            var report = await NetworkInventoryService.UpdateReportByViewAsync(DatabaseContext, id, editViewModel, false).ConfigureAwait(false);
            return Ok(new NetworkInventoryReportView(report));
        }

        /// <summary>
        /// Delete a report.
        /// </summary>
        /// <returns>Return Ok on success</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ErrorView), Description = "On succes, return Ok")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}")]
        [HttpDelete]
        public async Task<IActionResult> DeleteReportAsync([FromRoute(Name = "id")] int id)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // The service is awaited before Ok is returned, so a failure inside the delete reaches
            // the caller as an error instead of a 200 with no body.
            await NetworkInventoryService.DeleteReportAsync(DatabaseContext, id, false).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Export report summary as doc
        /// </summary>
        /// <returns>Return download pdf or csv file</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/summary/doc")]
        [HttpPost]
        public async Task<IActionResult> ExportReportSummaryAsync([FromRoute(Name = "id")] int id, [FromBody] List<NetworkInventoryExportColumnView> exportConfig, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] DocType docType = default)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // The report is loaded only so its name can go into the audit entry. The
            // null-conditional report?.Name below keeps a null report from failing the export.
            var report = await NetworkInventoryService.GetReportAsync(DatabaseContext, id, true).ConfigureAwait(false);
            // No skip or take is passed here, unlike in the list action, so paging is left to the
            // PageOptions constructor's defaults while filtering and sorting still follow the
            // query string.
            var options = new PageOptions<NetworkInventorySummaryView, InventorySummary>(query, sortProperty, sortAsc);
            var summaryPage = await NetworkInventoryService.GetInventorySummaryAsync(DatabaseContext, id, options).ConfigureAwait(false);
            // Summaries stay null if the page or its Items is null; the value is handed on
            // unchanged to the report generator.
            var summaries = summaryPage?.Items?.Select(x => new NetworkInventorySummaryView(x)).ToList();
            // Loads the rows, the column settings posted in the body, and null as the third
            // argument into the generator. Both write paths below read this state, so this call
            // must come before them.
            ReportGenerator.SetInventorySummaryData(summaries, exportConfig, null);
            // Excel is written directly into the response, while every other document type goes
            // through ReportGeneratorHelper into a buffered stream.
            if (docType == DocType.Excel)
            {
                // User preferences are read here, while the request's DatabaseContext and token
                // user are in hand, and the callback below only captures the result.
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                // The callback runs when ASP.NET executes the result, after this method has
                // returned. Because the audit call comes after the awaited write, a failed Excel
                // write leaves no audit entry.
                return new FileStreamCallbackResult("application/vnd.ms-excel", "InventoryReportSummary.xlsx",
                    async stream =>
                    {
                        await ReportGenerator.WriteExcelReport(stream, userPreferences, "InventoryReportSummary");
                        // The second argument is true for this report-summary export, while the
                        // report-device exports pass false.
                        AuditLoggingService.NetworkInventoryExported(docType, true, id, report?.Name);
                    });
            }

            // The helper returns the rendered document and a file name chosen by it, so the name
            // sent to the client may differ from the base name given here.
            var (stream, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "InventoryReportSummary", true);
            // Unlike the Excel path, the audit entry is written as soon as the document is
            // rendered, before any bytes reach the client.
            AuditLoggingService.NetworkInventoryExported(docType, true, id, report?.Name);
            // The stream is rewound to the start so that File copies the whole document; a stream
            // left at its end after writing would send zero bytes.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            // Uses the generic octet-stream type for every non-Excel document, so the client
            // depends on the file name for the format.
            return File(stream, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Retrieve summary for a report.
        /// </summary>
        /// <returns>Return list of report summary</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventorySummaryView>), Description = "On success, return list of report summary")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/summary")]
        [HttpGet]
        public async Task<IActionResult> GetReportSummaryAsync([FromRoute(Name = "id")] int id, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // Statistics are fetched separately from the summary page, so the counts in the
            // headers describe the whole report regardless of the filter and paging applied to the
            // rows.
            var stats = await NetworkInventoryService.GetInventoryStatisticsAsync(DatabaseContext, id).ConfigureAwait(false);
            var options = new PageOptions<NetworkInventorySummaryView, InventorySummary>(query, sortProperty, sortAsc, skip, take);
            var summaries = await NetworkInventoryService.GetInventorySummaryAsync(DatabaseContext, id, options).ConfigureAwait(false);
            // The projection is null-safe but has no fallback, so a missing page produces a null
            // body here, unlike the report list, which falls back to an empty list.
            var results = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, summaries?.Items?.Select(x => new NetworkInventorySummaryView(x)).ToList());
            Response.Headers.Add("total-count", summaries.TotalCount.ToString());
            // Five statistics go out as headers next to total-count: all devices, found devices,
            // new devices, manufacturers and models, each written as a decimal string.
            Response.Headers.Add("total-count-devices", stats.TotalDevicesCount.ToString());
            Response.Headers.Add("total-count-devices-found", stats.FoundDevicesCount.ToString());
            Response.Headers.Add("total-count-devices-new", stats.NewDevicesCount.ToString());
            Response.Headers.Add("total-count-manufacturers", stats.ManufacturersCount.ToString());
            Response.Headers.Add("total-count-models", stats.ModelsCount.ToString());
            return results;
        }

        /// <summary>
        /// Export report devices as doc
        /// </summary>
        /// <returns>Return download pdf or csv file</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/devices/doc")]
        [HttpPost]
        public async Task<IActionResult> ExportReportDevicesAsync([FromRoute(Name = "id")] int id, [FromBody] List<NetworkInventoryExportColumnView> exportConfig, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] DocType docType = default)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            var report = await NetworkInventoryService.GetReportAsync(DatabaseContext, id, true).ConfigureAwait(false);
            // The row type here is InventoryReportDevice, devices within one report, while the
            // inventory-wide export uses InventoryDevice.
            var options = new PageOptions<NetworkInventoryDeviceView, InventoryReportDevice>(query, sortProperty, sortAsc);
            var devicesPage = await NetworkInventoryService.GetReportDeviceViewsPageAsync(DatabaseContext, id, options).ConfigureAwait(false);
            // The service already returns device views, so Items is passed directly with no
            // projection, unlike the summary exports.
            ReportGenerator.SetInventoryDevicesData(devicesPage.Items, exportConfig, null);
            if (docType == DocType.Excel)
            {
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                return new FileStreamCallbackResult("application/vnd.ms-excel", "InventoryReportDevices.xlsx",
                    async stream =>
                    {
                        await ReportGenerator.WriteExcelReport(stream, userPreferences, "InventoryReportDevices");
                        // Passes false as the second audit argument, where the report-summary
                        // export passes true, along with the report id and name.
                        AuditLoggingService.NetworkInventoryExported(docType, false, id, report?.Name);
                    });
            }

            // Same buffered path as the summary export: render through the helper, write the audit
            // entry, then rewind before returning.
            var (stream, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "InventoryReportDevices", true);
            AuditLoggingService.NetworkInventoryExported(docType, false, id, report?.Name);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return File(stream, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Retrieve devices for a report.
        /// </summary>
        /// <returns>Return list of report devices views</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventoryDeviceView>), Description = "On success, return report devices")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/devices")]
        [HttpGet]
        public async Task<IActionResult> GetReportDevicesAsync([FromRoute(Name = "id")] int id, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            var options = new PageOptions<NetworkInventoryDeviceView, InventoryReportDevice>(query, sortProperty, sortAsc, skip, take);
            var devices = await NetworkInventoryService.GetReportDeviceViewsPageAsync(DatabaseContext, id, options).ConfigureAwait(false);
            // Items is sent as the service returned it, already view objects, so no per-item
            // conversion takes place here.
            var results = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, devices.Items);
            // As in the other list actions, the header holds the total number of matching devices
            // in this report, not the size of the returned page.
            Response.Headers.Add("total-count", devices.TotalCount.ToString());
            return results;
        }

        /// <summary>
        /// Mark report devices as seen.
        /// </summary>
        /// <returns>Return Ok on success</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/devices/seen")]
        [HttpPut]
        public async Task<IActionResult> MarkReportDevicesAsSeen([FromRoute(Name = "id")] int id, [FromBody] int[] deviceIds)
        {
            // The device ids come from a JSON array in the request body, and the route id limits
            // the change to that report; nothing else is checked here before the service call.
            await NetworkInventoryService.MarkReportDevicesAsSeenAsync(DatabaseContext, id, deviceIds).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Delete report devices.
        /// </summary>
        /// <returns>Return Ok on success</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{reportId}/devices")]
        [HttpDelete]
        public async Task<IActionResult> DeleteReportDevicesAsync([FromRoute(Name = "reportId")] int reportId, [FromQuery] int[] deviceIds)
        {
            // The route parameter is named reportId rather than id, so the FromRoute name below
            // must match the template or binding fails.
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // deviceIds binds from repeated query keys, so ?deviceIds=3&deviceIds=7 gives {3, 7};
            // with no keys the array is empty and is passed on that way.
            await NetworkInventoryService.DeleteReportDevicesAsync(DatabaseContext, reportId, deviceIds, false).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Export inventory summary for reports.
        /// </summary>
        /// <returns>Return download file</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/summary/doc")]
        [HttpPost]
        public async Task<IActionResult> ExportSummaryAsync([FromBody] List<NetworkInventoryExportColumnView> exportConfig, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] DocType docType = default)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            var options = new PageOptions<NetworkInventorySummaryView, InventorySummary>(query, sortProperty, sortAsc);
            // Passes null where the per-report actions pass a report id, so the same summary query
            // runs without restricting it to one report.
            var summaryPage = await NetworkInventoryService.GetInventorySummaryAsync(DatabaseContext, null, options).ConfigureAwait(false);
            var summaries = summaryPage?.Items?.Select(x => new NetworkInventorySummaryView(x)).ToList();
            ReportGenerator.SetInventorySummaryData(summaries, exportConfig, null);
            if (docType == DocType.Excel)
            {
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                // Uses the same lazy Excel pattern as the per-report exports, with its own file
                // name and sheet name.
                return new FileStreamCallbackResult("application/vnd.ms-excel", "InventorySummary.xlsx",
                    async stream =>
                    {
                        await ReportGenerator.WriteExcelReport(stream, userPreferences, "InventorySummary");
                        AuditLoggingService.NetworkInventoryExported(docType, false);
                    });
            }

            var (stream, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "InventorySummary", true);
            AuditLoggingService.NetworkInventoryExported(docType, true);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return File(stream, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Retrieve inventory summary for reports.
        /// </summary>
        /// <returns>Return summary view</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventorySummaryView>), Description = "On success, return summary view")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/summary")]
        [HttpGet]
        public async Task<IActionResult> GetSummaryAsync([FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            var options = new PageOptions<NetworkInventorySummaryView, InventorySummary>(query, sortProperty, sortAsc, skip, take);
            var summaries = await NetworkInventoryService.GetInventorySummaryAsync(DatabaseContext, null, options).ConfigureAwait(false);
            // The body is built before the statistics are read, but the headers added afterwards
            // still go out, because the response is not written until the returned result runs.
            var results = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, summaries?.Items?.Select(x => new NetworkInventorySummaryView(x)).ToList());
            Response.Headers.Add("total-count", summaries.TotalCount.ToString());

            // Called with null instead of a report id, and only three of the statistics are sent
            // as headers here; the found and new counts used by the per-report summary are not.
            var stats = await NetworkInventoryService.GetInventoryStatisticsAsync(DatabaseContext, null).ConfigureAwait(false);
            Response.Headers.Add("total-count-devices", stats.TotalDevicesCount.ToString());
            Response.Headers.Add("total-count-manufacturers", stats.ManufacturersCount.ToString());
            Response.Headers.Add("total-count-models", stats.ModelsCount.ToString());
            return results;
        }

        /// <summary>
        /// Export inventory devices for reports.
        /// </summary>
        /// <returns>Return download file</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/devices/doc")]
        [HttpPost]
        public async Task<IActionResult> ExportDevicesAsync([FromBody] List<NetworkInventoryExportColumnView> exportConfig, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] DocType docType = default)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // Pages InventoryDevice rows from the whole inventory rather than devices within one
            // report, so GetDeviceViewsPageAsync takes no report id.
            var options = new PageOptions<NetworkInventoryDeviceView, InventoryDevice>(query, sortProperty, sortAsc);
            var devicesPage = await NetworkInventoryService.GetDeviceViewsPageAsync(DatabaseContext, options).ConfigureAwait(false);
            // As in the report-device export, the service returns views, so Items goes straight to
            // the generator together with the posted column settings.
            ReportGenerator.SetInventoryDevicesData(devicesPage.Items, exportConfig, null);
            if (docType == DocType.Excel)
            {
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                return new FileStreamCallbackResult("application/vnd.ms-excel", "InventoryDevices.xlsx",
                    async stream =>
                    {
                        await ReportGenerator.WriteExcelReport(stream, userPreferences, "InventoryDevices");
                        AuditLoggingService.NetworkInventoryExported(docType, false);
                    });
            }

            var (stream, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "InventoryDevices", true);
            // The audit call passes only the document type and false, because no single report is
            // involved.
            AuditLoggingService.NetworkInventoryExported(docType, false);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return File(stream, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Retrieve inventory devices.
        /// </summary>
        /// <returns>Return list of inventory device views</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventoryDeviceView>), Description = "On success, return inventory devices")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/devices")]
        [HttpGet]
        public async Task<IActionResult> GetDevicesAsync([FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            var options = new PageOptions<NetworkInventoryDeviceView, InventoryDevice>(query, sortProperty, sortAsc, skip, take);
            // Uses the caller's skip and take, so unlike the export action only one page is
            // loaded, and the header below gives the total for paging.
            var devices = await NetworkInventoryService.GetDeviceViewsPageAsync(DatabaseContext, options).ConfigureAwait(false);
            var results = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, devices.Items);
            Response.Headers.Add("total-count", devices.TotalCount.ToString());
            return results;
        }

        /// <summary>
        /// Bulk update.
        /// </summary>
        /// <returns>Return Ok on success</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.Edit)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/devices")]
        [HttpPut]
        public async Task<IActionResult> UpdateDevicesAsync([FromBody] IEnumerable<NetworkInventoryDeviceView> viewEditModels)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // Applies every view in the body in one service call. The boolean literal is passed as
            // it stands, and Ok is returned only after the service finishes.
            await NetworkInventoryService.UpdateDevicesByViewAsync(DatabaseContext, viewEditModels, false).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Delete devices.
        /// </summary>
        /// <returns>Return Ok on success</returns>
        [ConnectAuthorize(PermissionTypes.ShadowAccess, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/devices")]
        [HttpDelete]
        public async Task<IActionResult> DelteDevicesAsync([FromQuery] int[] deviceIds)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.DisabledNetworkInventoryFeature);
            }

            // Ids bind from repeated query keys, as in the report-device delete; devices are
            // removed from the inventory as a whole, with no report involved.
            await NetworkInventoryService.DeleteDevicesAsync(DatabaseContext, deviceIds, false).ConfigureAwait(false);
            return Ok();
        }
    }
}
