/*
 * Exposes the network inventory HTTP API: create, read, update and delete for inventory reports,
 * paged listings of reports, report summaries, report devices and all devices, bulk device updates
 * and deletes, file exports, and starting a report search. Nearly every action first asks
 * INetworkInventoryService whether the inventory feature is enabled for the current
 * DatabaseContext, and throws the project's own UnauthorizedAccessException with
 * INVENTORY_DATABASE_DISABLED when it is not. All data work is then delegated to that service.
 * Listing actions wrap the query, sort and paging arguments in PageOptions and return one page in
 * the body plus a total-count header. Export actions load rows into the shared IReportGenerator,
 * then either stream an Excel workbook through a callback or write any other DocType to a memory
 * stream, and record each export through IAuditLoggingService.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.DocGeneration;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Holds no state of its own beyond the four injected services. DatabaseContext and TokenUser
    /// are not declared here and come from BaseApiController. Request and Response come from the
    /// MVC controller base.
    /// </summary>
    public class NetworkInventoryController : BaseApiController
    {
        /// <summary>
        /// Receives its collaborators through constructor injection and stores them in get-only
        /// properties, so they cannot be reassigned after construction.
        /// </summary>
        public NetworkInventoryController(INetworkInventoryService networkInventoryService, IReportGenerator reportGenerator,
            IAuditLoggingService auditLoggingService, ISecurityService securityService)
        {
            NetworkInventoryService = networkInventoryService;
            ReportGenerator = reportGenerator;
            SecurityService = securityService;
            AuditLoggingService = auditLoggingService;
        }

        private INetworkInventoryService NetworkInventoryService { get; }
        /// <summary>
        /// Holds data between calls. A Set…Data call stores the rows and the column configuration,
        /// and a later write call reads them back. Within one request the set call must come first.
        /// </summary>
        private IReportGenerator ReportGenerator { get; }
        /// <summary>
        /// Used here only to read the caller's user preferences for Excel exports.
        /// </summary>
        private ISecurityService SecurityService { get; }
        /// <summary>
        /// Used here only to record exports. The report-scoped exports pass the report id and name,
        /// and the global exports pass just the document type and the summary flag.
        /// </summary>
        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// Returns one page of reports. skip and take default to 0 and 100, so a request without
        /// them gets the first 100 matches. query, sortProperty and sortAsc are passed to
        /// PageOptions unchanged for the service to interpret.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventoryReportView>), Description = "On success, return reports")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> GetReportsAsync([FromQuery] string? query = null,
            [FromQuery] string? sortProperty = null, [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // The feature gate runs before any data access, so a disabled feature yields the
            // INVENTORY_DATABASE_DISABLED error instead of data. The same check opens most actions
            // below.
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var pageOptions = new PageOptions<NetworkInventoryReportView, InventoryReport>(query, sortProperty, sortAsc, skip, take);
            var result = await NetworkInventoryService.GetReportsPageAsync(DatabaseContext, pageOptions).ConfigureAwait(false);
            // Maps each entity to NetworkInventoryReportView. The null-conditionals turn a missing
            // result or item list into a null viewModel here rather than an exception.
            var viewModel = result?.Items?.Select(x => new NetworkInventoryReportView(x)).ToList();

            // Falls back to an empty list, so the body is [] rather than null when nothing was
            // mapped.
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, viewModel ?? new List<NetworkInventoryReportView>());
            // total-count carries the number of all matching reports, not just this page. With
            // take=100 and total-count=250, a client needs three requests: skip 0, 100 and 200.
            Response.Headers.Add("total-count", result.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// Creates a report from the posted view. Validation and mapping happen inside
        /// CreateReportByViewAsync, and anything it throws leaves the action unchanged.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.Created, typeof(NetworkInventoryReportView), Description = "On success, return created report")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(NetworkInventoryReportView), Description = "Invalid report input")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Create)]
        public async Task<IActionResult> AddReportAsync([FromBody] NetworkInventoryReportView editViewModel)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var resultEntity = await NetworkInventoryService.CreateReportByViewAsync(DatabaseContext, editViewModel).ConfigureAwait(false);
            // Answers 201 with a Location built from the stored entity's Id. For Id 42 the
            // location is /api/network-inventory/reports/42, and the body is the entity mapped
            // back to a view.
            return Created($"/api/network-inventory/reports/{resultEntity.Id}", new NetworkInventoryReportView(resultEntity));
        }

        /// <summary>
        /// Fetches one report by its route id. The id is not checked here, so the lookup and any
        /// not-found outcome belong to GetReportAsync.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(NetworkInventoryReportView), Description = "On success, return report")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Report not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> GetReportAsync([FromRoute(Name = "id")] int id)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var resultEntity = await NetworkInventoryService.GetReportAsync(DatabaseContext, id).ConfigureAwait(false);
            var viewModel = new NetworkInventoryReportView(resultEntity);

            return Ok(viewModel);
        }

        /// <summary>
        /// Updates a report. The route id and the body are handed to UpdateReportByViewAsync
        /// separately, and the controller does not compare the id with any field of the body.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(NetworkInventoryReportView), Description = "On success, return updated report")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(NetworkInventoryReportView), Description = "Invalid report input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Report not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Update)]
        public async Task<IActionResult> UpdateReportAsync([FromRoute(Name = "id")] int id, [FromBody] NetworkInventoryReportView editViewModel)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var resultEntity = await NetworkInventoryService.UpdateReportByViewAsync(DatabaseContext, id, editViewModel).ConfigureAwait(false);
            var viewModel = new NetworkInventoryReportView(resultEntity);

            // Returns the entity the service produced, mapped back to a view, so the client sees
            // the state after the update rather than an echo of its input.
            return Ok(viewModel);
        }

        /// <summary>
        /// Deletes a report by id and answers 200 with an empty body. Whatever the delete cascades
        /// to is decided by DeleteReportAsync.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(ErrorView), Description = "On succes, return Ok")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteReportAsync([FromRoute(Name = "id")] int id)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            await NetworkInventoryService.DeleteReportAsync(DatabaseContext, id).ConfigureAwait(false);

            return Ok();
        }

        /// <summary>
        /// Exports the summary rows of one report as a file. exportConfig in the body selects the
        /// columns, and query and sort match the listing endpoint. docType defaults to CSV, and
        /// only Excel takes the streaming branch.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/summary/doc")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> ExportReportSummaryAsync([FromRoute(Name = "id")] int id, [FromBody] List<NetworkInventoryExportColumnView> exportConfig,
            [FromQuery] string? query = null, [FromQuery] string? sortProperty = null,
            [FromQuery] bool sortAsc = true, [FromQuery] DocType docType = DocType.CSV)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            // The report is loaded so the audit entry can carry its name. report?.Name tolerates a
            // null result.
            InventoryReport? report = await NetworkInventoryService.GetReportAsync(DatabaseContext, id, true).ConfigureAwait(false);
            // No skip or take are passed, so the export uses PageOptions' own defaults rather than
            // the 0 and 100 of the listing endpoints. Filtering and sorting still follow what the
            // client sent.
            var pageOptions = new PageOptions<NetworkInventorySummaryView, InventorySummary>(query, sortProperty, sortAsc);
            var result = await NetworkInventoryService.GetInventorySummaryAsync(DatabaseContext, id, pageOptions).ConfigureAwait(false);
            var viewModel = result?.Items?.Select(x => new NetworkInventorySummaryView(x)).ToList();

            // Loads the rows and the requested columns into the generator. Both write paths below
            // read this state, so this call must stay ahead of them.
            ReportGenerator.SetInventorySummaryData(viewModel, exportConfig);
            if (docType == DocType.Excel)
            {
                // The preferences are read before the result is returned, so the callback only
                // uses the captured value.
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                // The workbook is written inside the callback given to FileStreamCallbackResult,
                // which receives the output stream. The audit entry follows the write, so it is
                // recorded only when WriteExcelReport completes without throwing.
                return new FileStreamCallbackResult("application/vnd.ms-excel", "InventoryReportSummary.xlsx", async stream =>
                {
                    await ReportGenerator.WriteExcelReport(stream, userPreferences, "InventoryReportSummary");
                    AuditLoggingService.NetworkInventoryExported(docType, summary: true, id, report?.Name);
                });
            }

            // Any non-Excel type is rendered by the helper into a stream and a file name based on
            // docType and the given base name.
            var (ms, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "InventoryReportSummary", true);
            AuditLoggingService.NetworkInventoryExported(docType, summary: true, id, report?.Name);
            // Rewinds the stream so File() reads from the first byte. A stream left at its end
            // after writing would produce an empty download.
            ms.Seek(0, SeekOrigin.Begin);
            return File(ms, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Returns one page of summary rows for a report, and puts the report's statistics in
        /// response headers next to total-count.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventorySummaryView>), Description = "On success, return list of report summary")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/summary")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> GetReportSummaryAsync([FromRoute(Name = "id")] int id, [FromQuery] string? query = null,
            [FromQuery] string? sortProperty = null, [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            // Statistics take only the report id, not the query or paging. The device,
            // manufacturer and model counts therefore describe the whole report, while total-count
            // follows the filtered summary.
            var statisticsResult = await NetworkInventoryService.GetInventoryStatisticsAsync(DatabaseContext, id).ConfigureAwait(false);
            var pageOptions = new PageOptions<NetworkInventorySummaryView, InventorySummary>(query, sortProperty, sortAsc, skip, take);
            var summaryResult = await NetworkInventoryService.GetInventorySummaryAsync(DatabaseContext, id, pageOptions).ConfigureAwait(false);
            var viewModel = summaryResult?.Items?.Select(x => new NetworkInventorySummaryView(x)).ToList();

            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, viewModel);
            // total-count is the number of summary rows matching the query, which can differ from
            // the device counts that follow.
            Response.Headers.Add("total-count", summaryResult.TotalCount.ToString());
            // The five statistics headers are total devices, found devices, new devices,
            // manufacturers and models, each written as a plain integer string.
            Response.Headers.Add("total-count-devices", statisticsResult.TotalDevicesCount.ToString());
            Response.Headers.Add("total-count-devices-found", statisticsResult.FoundDevicesCount.ToString());
            Response.Headers.Add("total-count-devices-new", statisticsResult.NewDevicesCount.ToString());
            Response.Headers.Add("total-count-manufacturers", statisticsResult.ManufacturersCount.ToString());
            Response.Headers.Add("total-count-models", statisticsResult.ModelsCount.ToString());
            return response;
        }

        /// <summary>
        /// Exports the devices of one report. It follows the same steps as the report summary
        /// export but writes device rows and logs the export with summary set to false.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/devices/doc")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> ExportReportDevicesAsync([FromRoute(Name = "id")] int id, [FromBody] List<NetworkInventoryExportColumnView> exportConfig,
            [FromQuery] string? query = null, [FromQuery] string? sortProperty = null,
            [FromQuery] bool sortAsc = true, [FromQuery] DocType docType = DocType.CSV)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var report = await NetworkInventoryService.GetReportAsync(DatabaseContext, id, true).ConfigureAwait(false);
            var pageOptions = new PageOptions<NetworkInventoryDeviceView, InventoryReportDevice>(query, sortProperty, sortAsc);
            // The service already returns NetworkInventoryDeviceView items, so result.Items goes
            // to the generator without the mapping step the summary exports need.
            var result = await NetworkInventoryService.GetReportDeviceViewsPageAsync(DatabaseContext, id, pageOptions).ConfigureAwait(false);
            ReportGenerator.SetInventoryDevicesData(result.Items, exportConfig);
            if (docType == DocType.Excel)
            {
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                return new FileStreamCallbackResult("application/vnd.ms-excel", "InventoryReportDevices.xlsx", async stream =>
                {
                    await ReportGenerator.WriteExcelReport(stream, userPreferences, "InventoryReportDevices");
                    // Logged after the workbook is written, with the report id and the name loaded
                    // above.
                    AuditLoggingService.NetworkInventoryExported(docType, summary: false, id, report?.Name);
                });
            }

            var (ms, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "InventoryReportDevices", true);
            AuditLoggingService.NetworkInventoryExported(docType, summary: false, id, report?.Name);
            ms.Seek(0, SeekOrigin.Begin);
            return File(ms, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Returns one page of a report's devices. The items come back from the service already as
        /// views and are sent as they are.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventoryDeviceView>), Description = "On success, return report devices")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/devices")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> GetReportDevicesAsync([FromRoute(Name = "id")] int id, [FromQuery] string? query = null,
            [FromQuery] string? sortProperty = null, [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }
            var pageOptions = new PageOptions<NetworkInventoryDeviceView, InventoryReportDevice>(query, sortProperty, sortAsc, skip, take);
            var result = await NetworkInventoryService.GetReportDeviceViewsPageAsync(DatabaseContext, id, pageOptions).ConfigureAwait(false);

            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);
            // total-count counts all devices of the report that match the query, not only the
            // current page.
            Response.Headers.Add("total-count", result.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// Marks devices of a report as seen. The ids come from the JSON body as an array such as
        /// [3, 7] and are passed with the report id to the service. The route requires Read
        /// permission.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/devices/seen")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> MarkReportDevicesAsSeen([FromRoute(Name = "id")] int id, [FromBody] int[] deviceIds)
        {
            await NetworkInventoryService.MarkReportDevicesAsSeenAsync(DatabaseContext, id, deviceIds).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Removes devices from a report. The route parameter is named reportId, and the ids bind
        /// from repeated query keys, so ?deviceIds=3&amp;deviceIds=7 yields [3, 7].
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{reportId}/devices")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteReportDevicesAsync([FromRoute(Name = "reportId")] int reportId, [FromQuery] int[] deviceIds)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            await NetworkInventoryService.DeleteReportDevicesAsync(DatabaseContext, reportId, deviceIds).ConfigureAwait(false);

            return Ok();
        }

        /// <summary>
        /// Exports the summary across all reports. It follows the same steps as the report summary
        /// export but has no report to load, so the audit entry carries neither an id nor a name.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/summary/doc")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> ExportSummaryAsync([FromBody] List<NetworkInventoryExportColumnView> exportConfig,
            [FromQuery] string? query = null, [FromQuery] string? sortProperty = null,
            [FromQuery] bool sortAsc = true, [FromQuery] DocType docType = DocType.CSV)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var pageOptions = new PageOptions<NetworkInventorySummaryView, InventorySummary>(query, sortProperty, sortAsc);
            // A null report id asks GetInventorySummaryAsync for the summary across all reports,
            // the same call the report-scoped endpoints make with an id.
            var result = await NetworkInventoryService.GetInventorySummaryAsync(DatabaseContext, null, pageOptions).ConfigureAwait(false);
            var viewModel = result?.Items?.Select(x => new NetworkInventorySummaryView(x)).ToList();

            ReportGenerator.SetInventorySummaryData(viewModel, exportConfig);
            if (docType == DocType.Excel)
            {
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                return new FileStreamCallbackResult("application/vnd.ms-excel", "InventorySummary.xlsx", async stream =>
                {
                    await ReportGenerator.WriteExcelReport(stream, userPreferences, "InventorySummary");
                    AuditLoggingService.NetworkInventoryExported(docType, summary: true);
                });
            }

            var (ms, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "InventorySummary", true);
            AuditLoggingService.NetworkInventoryExported(docType, summary: true);
            ms.Seek(0, SeekOrigin.Begin);
            return File(ms, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Returns one page of the summary across all reports, with total-count and three
        /// statistics headers.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventorySummaryView>), Description = "On success, return summary view")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/summary")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> GetSummaryAsync([FromQuery] string? query = null,
            [FromQuery] string? sortProperty = null, [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var pageOptions = new PageOptions<NetworkInventorySummaryView, InventorySummary>(query, sortProperty, sortAsc, skip, take);
            var result = await NetworkInventoryService.GetInventorySummaryAsync(DatabaseContext, null, pageOptions).ConfigureAwait(false);
            var viewModel = result?.Items?.Select(x => new NetworkInventorySummaryView(x)).ToList();

            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, viewModel);
            Response.Headers.Add("total-count", result.TotalCount.ToString());

            // Statistics are fetched after the response object is built. Headers added here still
            // reach the client, because MVC executes the returned result only after the action
            // finishes.
            var statisticsResult = await NetworkInventoryService.GetInventoryStatisticsAsync(DatabaseContext, null).ConfigureAwait(false);
            // Only the total devices, manufacturers and models counts are sent here. The found and
            // new device headers appear only on the report-scoped summary.
            Response.Headers.Add("total-count-devices", statisticsResult.TotalDevicesCount.ToString());
            Response.Headers.Add("total-count-manufacturers", statisticsResult.ManufacturersCount.ToString());
            Response.Headers.Add("total-count-models", statisticsResult.ModelsCount.ToString());
            return response;
        }

        /// <summary>
        /// Exports the global device list. PageOptions is typed on InventoryDevice rather than
        /// InventoryReportDevice because the rows are not tied to one report.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IActionResult), Description = "On success, return download pdf or csv file")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/devices/doc")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> ExportDevicesAsync([FromBody] List<NetworkInventoryExportColumnView> exportConfig,
            [FromQuery] string? query = null, [FromQuery] string? sortProperty = null,
            [FromQuery] bool sortAsc = true, [FromQuery] DocType docType = DocType.CSV)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var pageOptions = new PageOptions<NetworkInventoryDeviceView, InventoryDevice>(query, sortProperty, sortAsc);
            // As with report devices, the service returns views, so the items go to the generator
            // without mapping.
            var result = await NetworkInventoryService.GetDeviceViewsPageAsync(DatabaseContext, pageOptions).ConfigureAwait(false);
            ReportGenerator.SetInventoryDevicesData(result.Items, exportConfig);
            if (docType == DocType.Excel)
            {
                var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, TokenUser.UserId);
                return new FileStreamCallbackResult("application/vnd.ms-excel", "InventoryDevices.xlsx", async stream =>
                {
                    await ReportGenerator.WriteExcelReport(stream, userPreferences, "InventoryDevices");
                    AuditLoggingService.NetworkInventoryExported(docType, summary: false);
                });
            }

            var (ms, fileName) = ReportGeneratorHelper.ExportReportToStream(ReportGenerator, docType, "InventoryDevices", true);
            AuditLoggingService.NetworkInventoryExported(docType, summary: false);
            ms.Seek(0, SeekOrigin.Begin);
            return File(ms, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Returns one page of all inventory devices, with total-count covering every match of the
        /// query.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<NetworkInventoryDeviceView>), Description = "On success, return inventory devices")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/devices")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Read)]
        public async Task<IActionResult> GetDevicesAsync([FromQuery] string? query = null,
            [FromQuery] string? sortProperty = null, [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            var pageOptions = new PageOptions<NetworkInventoryDeviceView, InventoryDevice>(query, sortProperty, sortAsc, skip, take);
            var result = await NetworkInventoryService.GetDeviceViewsPageAsync(DatabaseContext, pageOptions).ConfigureAwait(false);

            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);
            Response.Headers.Add("total-count", result.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// Updates several devices in one call from the posted views. How each view is matched to a
        /// stored device is left to UpdateDevicesByViewAsync, and the action answers 200 with no
        /// body.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/devices")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Update)]
        public async Task<IActionResult> UpdateDevicesAsync([FromBody] IEnumerable<NetworkInventoryDeviceView> viewEditModels)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            await NetworkInventoryService.UpdateDevicesByViewAsync(DatabaseContext, viewEditModels).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Deletes devices by id across the inventory. The ids bind from repeated deviceIds query
        /// keys, the same way as in the report-scoped delete.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/devices")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Delete)]
        public async Task<IActionResult> DelteDevicesAsync([FromQuery] int[] deviceIds)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            await NetworkInventoryService.DeleteDevicesAsync(DatabaseContext, deviceIds).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Starts a search for an existing report. It requires Create permission, and the result is
        /// wrapped in NetworkInventorySearchStartResultView, which the Swagger annotation describes
        /// as the estimated time.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(NetworkInventorySearchStartResultView), Description = "Estimated time, required for a started search")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Search cannot be started (search config invalid)")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Report id is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/network-inventory/reports/{id}/start-search")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.NetworkInventory, FunctionPermissions.Create)]
        public async Task<IActionResult> StartSearchAsync([FromRoute(Name = "id")] int id)
        {
            if (!NetworkInventoryService.IsFeatureToggleEnabledForNetworkInventory(DatabaseContext))
            {
                throw new UnauthorizedAccessException(ErrorCode.INVENTORY_DATABASE_DISABLED);
            }

            // The caller's user id from the token is handed to the service together with the
            // report id. The final true is passed through unchanged.
            var resultModel = await NetworkInventoryService.StartSearchForReportAsync(DatabaseContext, id, TokenUser.UserId, true).ConfigureAwait(false);
            var searchStartResult = new NetworkInventorySearchStartResultView(resultModel);
            return Ok(searchStartResult);
        }
    }
}
