using System.ComponentModel;
using System.Net;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Controllers;

/// <summary>
/// Log endpoints for callers holding read rights on Logs; both actions hand the query, the response
/// and the shared DatabaseContext to ILogService, which produces the output.
/// </summary>
public class LogsController : BaseApiController
{
    public LogsController(ILogService logService)
    {
        LogService = logService;
    }

    /// <summary>
    /// Set once in the constructor; the controller keeps no other state.
    /// </summary>
    private ILogService LogService { get; }

    /// <summary>
    ///     Query log entries
    /// </summary>
    /// <param name="logQuery">The log query.</param>
    /// <param name="skip">Skip query - Used in paging results. The number of result records to skip in order to fetch the target page.</param>
    /// <param name="take">Take query - Used in paging results. The number of result records per page.</param>
    /// <param name="sortField">Log query that supports property navigation and projection expression. Can be used for ordering the result.</param>
    /// <param name="sortAsc">Determines the result sorting direction. If set to <code>true</code>, the result will be sorted in ascending order.</param>
    /// <response code="200">On success, return Log entries</response>
    /// <response code="400">Invalid query parameters.</response>
    /// <response code="500">Internal system errors.</response>
    [ConnectAuthorize(PermissionTypes.Logs, FunctionPermissions.Read)]
    [Route("api/logs")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(List<SerializableLogEntryView>), Description = "On success, return Log entries")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query parameters.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpPost]
    public async Task<IActionResult> QueryLogs(
        [FromBody] LogQueryView logQuery,
        [FromQuery]  int skip = 0,
        [FromQuery] int take = 1000,
        [FromQuery] string sortField = null,
        [FromQuery] bool sortAsc = true)
    {
        // The service writes the matching entries to HttpContext.Response and returns the result,
        // so paging and ordering are applied there. With the defaults, skip 0 and take 1000 give
        // the first 1000 entries; skip 2000 with take 1000 gives the third page.
        return await LogService.PushLogEntriesToResponseAsync(HttpContext.Response, DatabaseContext, logQuery, skip, take, sortField, sortAsc);
    }

    /// <summary>
    ///     Query log entries with download request for zip file.
    /// </summary>
    /// <param name="logQuery">The log query.</param>
    /// <response code="200">On success, return zipped logs</response>
    /// <response code="500">Internal system errors.</response>
    [ConnectAuthorize(PermissionTypes.Logs, FunctionPermissions.Read)]
    [Route("api/logs/download")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return zipped logs")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpPost]
    public async Task<IActionResult> DownloadLogsZipAsync([FromBody] LogQueryView logQuery)
    {
        // The archive is written straight into Response by the service, so this action must not
        // touch the response body itself; unlike QueryLogs, no paging or sorting is applied here
        // and every entry matching logQuery goes into the zip.
        return await LogService.PushDownloadLogsZipToResponseAsync(Response, DatabaseContext, logQuery);
    }
}
