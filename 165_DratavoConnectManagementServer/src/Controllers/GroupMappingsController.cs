/*
 * Exposes the HTTP endpoints for group mappings: create one or many, list a page with a total
 * count, update, delete, enable or disable by id, look up a highest index for a name substring,
 * and export a CSV. Each action passes the base controller's DatabaseContext and its request
 * values to the injected IGroupMappingsService, logs success and returns. Each action is gated by
 * a ConnectAuthorize attribute that names the AutomaticGroupMapping permission and a create, read,
 * update or delete function permission. The CSV action is the only one that parses input itself or
 * catches an exception; errors raised by the other service calls propagate out of their actions.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.GroupMappings;
using System.Net;
using System.Reflection;
using System.Text.Json;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Group Mappings API
    /// </summary>
    public class GroupMappingsController : BaseApiController
    {
        /// <summary>
        /// One static logger tagged with this controller's type through reflection, shared by all
        /// requests.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set once by constructor injection; every action delegates its work to this service.
        /// </summary>
        private IGroupMappingsService GroupMappingsService { get; }

        public GroupMappingsController(IGroupMappingsService groupMappingsService)
        {
            GroupMappingsService = groupMappingsService;
        }

        /// <summary>
        /// Creates a new group mapping.
        /// </summary>
        /// <param name="inputGroupMappingView">Input group mapping view details.</param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type or group")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid GroupMappingView")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/group-mapping")]
        [HttpPost]
        public IActionResult CreateGroupMapping([FromBody] GroupMappingView inputGroupMappingView)
        {
            // The caller's user id from the token is handed to the service along with the new
            // mapping.
            var userId = TokenUser.UserId;

            // The single-item endpoint reuses the batch path by wrapping the view in a one-element
            // list, and passes false for deleteAll so existing mappings are not removed first.
            GroupMappingsService.CreateMultipleGroupMappings(DatabaseContext, new List<GroupMappingView> { inputGroupMappingView }, false, userId);

            Log.Information("Successfully created a new group mapping.");

            return Ok();
        }

        /// <summary>
        /// Creates new group mappings.
        /// </summary>
        /// <param name="inputGroupMappingViews">Input group mapping view details.</param>
        /// <param name="deleteAll">Whether to first delete all the existing GMs. If this value is false, then by default any existing GM with the same condition expression will be updated.</param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type or group")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid GroupMappingView")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/group-mappings")]
        [HttpPost]
        public IActionResult CreateGroupMappings([FromBody] List<GroupMappingView> inputGroupMappingViews, bool deleteAll = false)
        {
            var userId = TokenUser.UserId;

            // The whole list goes to the service in one call, together with the deleteAll flag
            // from the query string.
            GroupMappingsService.CreateMultipleGroupMappings(DatabaseContext, inputGroupMappingViews, deleteAll, userId);

            // The logged count is the size of the request list, not a count of rows the service
            // inserted or updated.
            Log.Information("Successfully created {Count} group mappings.", inputGroupMappingViews.Count);

            return Ok();
        }

        /// <summary>
        /// Get all the group mappings.
        /// </summary>
        /// <param name="sortProperty">Column name used for sorting groups.</param>
        /// <param name="sortAsc">Sort in ascending/descending order.</param>
        /// <param name="skip">Number of items to skip.</param>
        /// <param name="take">Max number of items to get.</param>
        /// <param name="sortOnCustomAttributes">Sort on custom attributes (using search) if value is true.</param>
        /// <returns>Retrieve response either OK or error message</returns>
        /// <param name="searchFilter">Filter used to match a specific set of devices.</param>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<GroupMappingView>),
                            Description = "On success, return list group mappings")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/display-group-mappings")]
        [HttpPost]
        public async Task<IActionResult> GetAllGroupMappings(
            [FromQuery] string sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 100,
            [FromQuery] bool sortOnCustomAttributes = false,
            [FromBody] FilterExBoolBase? searchFilter = null)
        {
            // The paging values pass through unchanged; for example skip=200 and take=100 ask for
            // the third page of 100, and the defaults return the first 100. The action is a POST
            // because the search filter travels in the body.
            var groupMappings = await GroupMappingsService.GetAllGroupMappings(
           DatabaseContext, sortProperty, sortAsc, skip, take, sortOnCustomAttributes, searchFilter, null);

            // Only the page items go into the response body; the total is sent separately in a
            // header.
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, groupMappings.Items);

            // The total-count header lets clients work out paging, for example a total of 250 with
            // take=100 means three pages.
            Response.Headers.Add("total-count", groupMappings.TotalCount.ToString());

            Log.Information("Successfully fetched all group mappings.");

            return response;
        }

        /// <summary>
        /// Updates the information of a group mapping.
        /// </summary>
        /// <param name="groupMappingId">Id of the group mapping.</param>
        /// <param name="inputGroupMappingView">Input group mapping view details.</param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device type or group")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid GroupMappingView or Invalid group mapping Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/group-mapping/{groupMappingId:int}")]
        [HttpPut]
        public IActionResult UpdateGroupMapping(
                          [FromRoute(Name = "groupMappingId")] int groupMappingId,
                          [FromBody] GroupMappingView inputGroupMappingView)
        {
            // The id is bound from the route, whose int constraint keeps non-numeric segments from
            // matching this action.
            GroupMappingsService.UpdateGroupMapping(DatabaseContext, groupMappingId, inputGroupMappingView);

            Log.Information("Successfully updated group mapping (Id = {GroupMappingId}).", groupMappingId);

            return Ok();
        }

        /// <summary>
        /// Deletes existing group mappings.
        /// </summary>
        /// <param name="groupMappingIds">Ids of group mappings.</param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid group mapping Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/group-mappings")]
        [HttpDelete]
        public IActionResult DeleteGroupMapping(
                    [FromBody] List<int> groupMappingIds)
        {
            // All ids from the DELETE body are handled in one service call.
            GroupMappingsService.DeleteGroupMappings(DatabaseContext, groupMappingIds);

            Log.Information("Successfully deleted {Count} group mappings.", groupMappingIds.Count);

            return Ok();
        }

        /// <summary>
        /// Enables group mappings.
        /// </summary>
        /// <param name="groupMappingIds">Ids of group mappings.</param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid group mapping Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/group-mappings/enable")]
        [HttpPut]
        public IActionResult EnableGroupMappings(
                    [FromBody] List<int> groupMappingIds)
        {
            // Enable and disable share one service method; true here enables.
            GroupMappingsService.EnableDisableGroupMappings(DatabaseContext, groupMappingIds, true);

            Log.Information("Successfully enabled {Count} group mappings.", groupMappingIds.Count);

            return Ok();
        }

        /// <summary>
        ///  Disables group mappings.
        /// </summary>
        /// <param name="groupMappingIds">Ids of group mappings.</param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid group mapping Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/group-mappings/disable")]
        [HttpPut]
        public IActionResult DisableGroupMappings(
                   [FromBody] List<int> groupMappingIds)
        {
            // Same service call as enabling, with false to disable.
            GroupMappingsService.EnableDisableGroupMappings(DatabaseContext, groupMappingIds, false);

            Log.Information("Successfully disabled {Count} group mappings.", groupMappingIds.Count);

            return Ok();
        }

        /// <summary>
        /// Retrieves the highest index valued from the specified nameSubstring ( Substring to search for in each Group Mapping's name).
        /// </summary>
        /// <param name="nameSubstring">nameSubstring - Substring to search for in each Group Mapping's name</param>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(int), Description = "On success, returns highest index")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null group mapping name")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/group-mappings/index")]
        [HttpGet]
        public IActionResult GetGroupMappingHighestIndex([FromQuery] string nameSubstring)
        {
            // The service result is returned as-is in a 200 response and is also logged with the
            // substring.
            var highestIndex = GroupMappingsService.GetGroupMappingHighestIndex(DatabaseContext, nameSubstring);

            Log.Information("The latest group mapping with the name {NameSubstring} has an index = {HighestIndex}.",
                            nameSubstring, highestIndex);

            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, highestIndex);
        }

        /// <summary>
        /// Get a CSV file of group mappings.
        /// </summary>
        /// <param name="sortProperty">Column name used for sorting groups.</param>
        /// <param name="sortAsc">Sort in ascending/descending order.</param>
        /// <param name="sortOnCustomAttributes">Sort on custom attributes (using search) if value is true.</param>
        /// <returns>Retrieve response either OK or error message</returns>
        /// <param name="searchFilter">Filter used to match a specific set of devices.</param>
        /// <param name="id">Retrieves only a subset of group mappings by ID</param>
        [ConnectAuthorize(PermissionTypes.AutomaticGroupMapping, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(int), Description = "On success, returns \"text/csv\" response")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string), Description = "Incorrect Search Filter")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/group-mappings/csv")]
        [HttpGet]
        public IActionResult GetGroupMappingInCSVFormat(
            [FromQuery] string? sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] bool sortOnCustomAttributes = false,
            [FromQuery] IReadOnlyList<int>? id = null,
            [FromQuery] string? searchFilter = null
            )
        {
            // This action is a GET, so the filter arrives as JSON text in the query string and is
            // parsed here; a null or empty value means no filter.
            FilterExBoolBase? searchFilterExpr = null;

            if (!string.IsNullOrEmpty(searchFilter))
            {
                try
                {
                    // Parsing happens before the streaming result is built, so a malformed filter
                    // gets a 400 before any CSV output is produced.
                    searchFilterExpr = JsonSerializer.Deserialize<FilterExBoolBase>(searchFilter);
                }
                catch (JsonException exception)
                {
                    // The error is logged, and the caller receives only a short message.
                    Log.Error(exception, "Could not deserialize searchFilter");
                    return BadRequest("Incorrect Search Filter");
                }
            }

            // The callback is not run here; it runs later, when the result is executed, and writes
            // the CSV into the stream it is given under a fixed download file name.
            return new FileStreamCallbackResult(contentType: "text/csv", fileDownloadName: "group-mappings.csv",
                                                async Task (stream) =>
                                                {
                                                    // Disposing the writer at the end of the callback
                                                    // flushes any buffered text into the stream.
                                                    await using var writer = new StreamWriter(stream);

                                                    // The export data is an async sequence that is read
                                                    // by the await foreach below, so rows are written as
                                                    // they arrive.
                                                    var groupMappingsData = GroupMappingsService.GetGroupMappingsExportData(
                                                                                        DatabaseContext, sortProperty, sortAsc,
                                                                                        searchFilterExpr, id);

                                                    // Tells CSVStreamBuilder to emit the header with the
                                                    // first row only; if the sequence is empty, no line
                                                    // is written at all, not even a header.
                                                    var isHeader = true;

                                                    await foreach (var groupMappingData in groupMappingsData)
                                                    {
                                                        await CSVStreamBuilder.WriteLineAsync(writer, groupMappingData, isHeader);

                                                        // Cleared after the first row so later rows are
                                                        // written without a header.
                                                        isHeader = false;
                                                    }
                                                });
        }
    }
}
