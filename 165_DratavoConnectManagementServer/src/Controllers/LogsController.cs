/*
 * Serves log entries over HTTP to callers holding SystemLogs read permission: one action returns a
 * queried, paged and sorted set, the other a zipped download. Both take the filter as a
 * LogQueryView body and give the log service the live HTTP response together with the
 * DatabaseContext from BaseApiController, taking the service's IActionResult back as their own
 * result.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using NSwag.Annotations;

using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class LogsController : BaseApiController
    {
        /// <summary>
        /// The log service is supplied by constructor injection and kept in a read-only property.
        /// </summary>
        public LogsController(ILogService logService)
        {
            LogService = logService;
        }

        private ILogService LogService { get; }

        [ConnectAuthorize(PermissionTypes.SystemLogs, FunctionPermissions.Read)]
        [Route("api/logs")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<SerializableLogEntryView>), Description = "On success, return Log entries")]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query parameters.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> QueryLogs([FromBody] LogQueryView logQuery,
            [FromQuery] int skip = 0, [FromQuery] int take = 1000, [FromQuery] string sortField = null, [FromQuery] bool sortAsc = true)
        {
            // Paging defaults to skip 0 and take 1000; sortField may be null, and the response
            // object is handed over so the service can write entries to it directly.
            return await LogService.PushLogEntriesToResponseAsync(HttpContext.Response, DatabaseContext, logQuery, skip, take, sortField, sortAsc);
        }

        [ConnectAuthorize(PermissionTypes.SystemLogs, FunctionPermissions.Read)]
        [Route("api/logs/download")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return zipped logs")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> DownloadLogsZipAsync([FromBody] LogQueryView logQuery)
        {
            // Takes the same filter body but no paging or sorting parameters; the zipped output is
            // written by the service onto the response.
            return await LogService.PushDownloadLogsZipToResponseAsync(Response, DatabaseContext, logQuery);
        }
    }
}
