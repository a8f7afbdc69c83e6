/*
 * Exposes HTTP endpoints for listing, creating, updating and deleting notes attached to devices
 * and to groups, handing each request to the injected INotesService together with the controller's
 * DatabaseContext. The three list actions share one shape: they pass the route id and the query,
 * sort and paging parameters to the service, put the returned Items in the body through
 * ControllerResponseHelper and report TotalCount in a "total-count" response header. The write
 * actions read the caller's user id from TokenUser, pass it to the service and wrap the service
 * result in a 201 or 200 response. The two delete actions return an empty 200, and permission
 * checks and the transaction filter are declared per action by attributes.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Provides an API for interacting with notes.
    /// </summary>
    public class NotesController : BaseApiController
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="NotesController"/> class.
        /// </summary>
        /// <param name="notesService"> The notes service.</param>

        public NotesController(INotesService notesService)
        {
            // Stores the injected service, which every action below calls with the shared
            // DatabaseContext.
            NotesService = notesService;
        }

        /// <summary>
        /// Set once by the constructor and only read afterwards; every action delegates its work to
        /// this service, so this controller holds no note logic of its own.
        /// </summary>
        private INotesService NotesService { get; }



        /// <summary>
        /// Gets the device notes.
        /// </summary>
        /// <param name="deviceId">The device id. </param>
        /// <param name="query">The query string parameter. </param>
        /// <param name="sortProperty">Name of the sort property. </param>
        /// <param name="sortAsc">True if the sort order is ascending. </param>
        /// <param name="skip">The number of rows to skip before starting to return rows from the query. Default is 0.</param>
        /// <param name="take">Maximum rows to return, Default is 100.</param>
        /// <returns>
        /// IActionResult.
        /// </returns>
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceNoteView>), Description = "On success, return list of devices notes")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/notes/device/{deviceId:int}")]
        [HttpGet]
        public IActionResult GetDeviceNotes([FromRoute(Name = "deviceId")] int deviceId, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // Binding example: GET api/notes/device/7?take=50&sortAsc=false yields deviceId 7,
            // query and sortProperty null, sortAsc false, skip 0 and take 50, and all six values
            // reach the service unchanged; a non-integer id segment fails the int route
            // constraint, so the action is not reached.
            var elements = NotesService.GetDeviceNotes(DatabaseContext, deviceId, query, sortProperty, sortAsc, skip, take);
            // CreateResponse is given only Items, so the body is the list of notes without the
            // count.
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, elements.Items);
            // The header carries TotalCount separately from the Items placed in the body, so a
            // client reads the count from the header and the notes from the body. It is added to
            // Response after the result object is built, which still works because the result is
            // only written out once the action returns.
            Response.Headers.Add("total-count", elements.TotalCount.ToString());

            return response;
        }

        /// <summary>
        /// GetGroupNotes
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="query">the query.</param>
        /// <param name="sortProperty">sort property</param>
        /// <param name="sortAsc">sort asc.</param>
        /// <param name="skip">skip the number.</param>
        /// <param name="take">the number to take </param>
        /// <returns>IActionResult</returns>
        [Route("api/notes/group/{groupId:int}")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read, PermissionTypes.Groups, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<GroupNoteView>), Description = "On success, return list of group notes")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        public IActionResult GetGroupNotes([FromRoute(Name = "groupId")] int groupId, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // Same flow as GetDeviceNotes, keyed by group id and returning group notes; only the
            // service call differs.
            var elements = NotesService.GetGroupNotes(DatabaseContext, groupId, query, sortProperty, sortAsc, skip, take);
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, elements.Items);
            Response.Headers.Add("total-count", elements.TotalCount.ToString());

            return response;
        }

        /// <summary>
        /// GetGroupMemberNotes
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="query">the query.</param>
        /// <param name="sortProperty">sort property</param>
        /// <param name="sortAsc">sort asc.</param>
        /// <param name="skip">skip the number.</param>
        /// <param name="take">the number to take </param>
        /// <returns>IActionResult</returns>
        [Route("api/notes/group/{groupId:int}/member")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read, PermissionTypes.Groups, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceNoteView>), Description = "On success, return device notes")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        public IActionResult GetGroupMemberNotes([FromRoute(Name = "groupId")] int groupId, [FromQuery] string query = null, [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0, [FromQuery] int take = 100)
        {
            // Uses the same route id as GetGroupNotes but asks the service for the notes of the
            // group's members, which the Swagger attribute documents as device notes, so the two
            // group endpoints differ only in the "/member" suffix.
            var deviceNotes = NotesService.GetGroupMemberNotes(DatabaseContext, groupId, query, sortProperty, sortAsc, skip, take);
            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, deviceNotes.Items);
            Response.Headers.Add("total-count", deviceNotes.TotalCount.ToString());

            return response;
        }

        /// <summary>
        /// DeleteDeviceNote
        /// </summary>
        /// <param name="noteId">The note identifier.</param>
        /// <returns>IActionResult</returns>
        [Route("api/notes/{noteId:int}/device")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpDelete]
        [DbContextTransactionFilter]
        public IActionResult DeleteDeviceNote([FromRoute(Name = "noteId")] int noteId)
        {
            // The service call is the only work; the action returns an empty 200 once it
            // completes, and any exception it throws propagates out of the action instead of
            // producing the Ok result.
            NotesService.DeleteDeviceNote(DatabaseContext, noteId);

            return Ok();
        }

        /// <summary>
        /// DeleteGroupNote
        /// </summary>
        /// <param name="noteId">The note identifier.</param>
        /// <returns>IActionResult</returns>
        [Route("api/notes/{noteId:int}/group")]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpDelete]
        [DbContextTransactionFilter]
        public IActionResult DeleteGroupNote([FromRoute(Name = "noteId")] int noteId)
        {
            // Group counterpart of DeleteDeviceNote; device and group notes are told apart by the
            // route suffix ("/device" or "/group") after the same numeric note id, so the same id
            // under the other suffix reaches the other service method.
            NotesService.DeleteGroupNote(DatabaseContext, noteId);

            return Ok();
        }

        /// <summary>
        /// CreateDeviceNote
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="note">The note.</param>
        /// <returns>IActionResult</returns>
        [Route("api/notes/device/{deviceId:int}")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(DeviceNoteView), Description = "On success, return device note")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        [DbContextTransactionFilter]
        public IActionResult CreateDeviceNote([FromRoute(Name = "deviceId")] int deviceId, [FromBody] DeviceNoteView note)
        {
            // The acting user is taken from the caller's token and passed to the service
            // separately from the note in the body.
            var userId = TokenUser.UserId;
            var result = NotesService.AddDeviceNote(DatabaseContext, userId, string.Empty, deviceId, note);
            // Responds 201 with the service result as body and a Location built from the route's
            // device id, e.g. "/api/notes/7/device" for deviceId 7.
            return Created($"/api/notes/{deviceId}/device", result);
        }

        /// <summary>
        /// CreateGroupNote
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="groupNote">The note.</param>
        /// <returns>IActionResult</returns>
        [Route("api/notes/group/{groupId:int}")]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(GroupNoteView), Description = "On success, return group note")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device group id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        [DbContextTransactionFilter]
        public IActionResult CreateGroupNote([FromRoute(Name = "groupId")] int groupId, [FromBody] GroupNoteView groupNote)
        {
            var userId = TokenUser.UserId;
            var result = NotesService.AddGroupNote(DatabaseContext, userId, string.Empty, groupId, groupNote);
            // Same response shape as CreateDeviceNote, with the group id in the Location, e.g.
            // "/api/notes/3/group" for groupId 3.
            return Created($"/api/notes/{groupId}/group", result);
        }

        /// <summary>
        /// UpdateDeviceNote
        /// </summary>
        /// <param name="deviceNoteId">The device note identifier.</param>
        /// <param name="noteView">The note view.</param>
        /// <returns>IActionResult</returns>
        [Route("api/notes/{deviceNoteId:int}/device")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceNoteView), Description = "On success, return updated device note")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device note id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPut]
        [DbContextTransactionFilter]
        public IActionResult UpdateDeviceNote([FromRoute(Name = "deviceNoteId")] int deviceNoteId, [FromBody] DeviceNoteView noteView)
        {
            var userId = TokenUser.UserId;
            // The route id here is the note's own id, not a device id, and the updated note
            // returned by the service is sent back with 200 rather than 201.
            var result = NotesService.UpdateDeviceNote(DatabaseContext, userId, string.Empty, deviceNoteId, noteView);

            return Ok(result);
        }

        /// <summary>
        /// UpdateGroupNote
        /// </summary>
        /// <param name="groupNoteId">The device group note identifier.</param>
        /// <param name="noteView">The note view.</param>
        /// <returns>IActionResult</returns>
        [Route("api/notes/{groupNoteId:int}/group")]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(GroupNoteView), Description = "On success, return updated device group note")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device group note id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPut]
        [DbContextTransactionFilter]
        public IActionResult UpdateGroupNote([FromRoute(Name = "groupNoteId")] int groupNoteId, [FromBody] GroupNoteView noteView)
        {
            var userId = TokenUser.UserId;
            // Group counterpart of UpdateDeviceNote; groupNoteId identifies the note itself and
            // the body is a GroupNoteView.
            var result = NotesService.UpdateGroupNote(DatabaseContext, userId, string.Empty, groupNoteId, noteView);

            return Ok(result);
        }
    }
}
